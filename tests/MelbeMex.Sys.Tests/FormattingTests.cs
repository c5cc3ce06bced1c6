/*
 * Checks FriendlyFormatter through string.Format with its custom format names, DataConvert's
 * mapping between DBNull and default values, and XmlHelper's typed attribute reads. The XmlHelper
 * cases use one taxi element that holds both good and bad attribute values. Each helper returns a
 * fallback instead of throwing: the default for DBNull or for text that cannot be parsed, and an
 * empty string for a distance that is not a number.
 */
using System;
using System.Text;
using System.Xml;
using Xunit;

namespace MelbeMex.Sys.Tests
{
    public class FormattingTests
    {
        private static string Friendly(string format, object arg)
        {
            return string.Format(new FriendlyFormatter(), format, arg);
        }

        private static XmlNode Taxi()
        {
            XmlDocument doc = new XmlDocument();
            // seats and tariff hold text that does not parse as a number, which supplies the
            // fallback cases.
            doc.LoadXml("<taxi id='12' seats='four' meter='True' rate='1.5' tariff='B' />");
            return doc.DocumentElement;
        }

        [Fact]
        public void FormatsDistancesDurationsSwitchesAndConvertsStoredValues()
        {
            // Registers fareNumber as another name for the numeric format 00000, so 42 prints as
            // 00042.
            FriendlyFormatter.AddFormatReplacer("fareNumber", "00000");

            Assert.Equal("85 Metres", Friendly("{0:distance}", 85));
            // Below 100 the distance stays in metres; from 100 up it is divided into kilometres,
            // so 1500 gives 1.5 and 100 gives 0.1.
            Assert.Equal("1.5 Kms", Friendly("{0:distance}", 1500));
            // 90061 seconds is one day plus 3661 seconds, so the short form shows the day count
            // and then 01:01:01.
            Assert.Equal("1 days 01:01:01", Friendly("{0:seconds_duration_short}", 90061));
            Assert.Equal("1 Hour 1 Minute 1 Second", Friendly("{0:seconds_duration}", 3661));
            Assert.Equal("2 Hours 5 Minutes", Friendly("{0:minutes_duration}", 125));
            Assert.Equal("On", Friendly("{0:OnOff}", true));
            Assert.Equal("Fare 00042", Friendly("Fare {0:fareNumber}", 42));
            Assert.Equal(7, DataConvert.ToInt(DBNull.Value, 7));
            Assert.Equal(-1, XmlHelper.GetAttribute(Taxi(), "seats", -1));
        }

        [Fact]
        public void FriendlyFormatterBoundariesTimeSpansAndBadArguments()
        {
            Assert.Equal("99 Metres", Friendly("{0:distance}", 99));
            Assert.Equal("0.1 Kms", Friendly("{0:distance}", 100));
            Assert.Equal("01:02:05", Friendly("{0:seconds_duration_short}", new TimeSpan(1, 2, 5)));
            // 26 hours stays as hours rather than becoming a day; Replace and Trim absorb the
            // spacing left where a zero part is dropped.
            Assert.Equal("26 Hours 2 Seconds", Friendly("{0:seconds_duration}", TimeSpan.FromSeconds(26 * 3600 + 2)).Replace("  ", " "));
            Assert.Equal("26 Hours", Friendly("{0:minutes_duration}", TimeSpan.FromHours(26)).Trim());
            Assert.Equal("Off", Friendly("{0:OnOff}", false));
            // A value the format cannot take gives an empty string, while an unknown format name
            // falls back to the value's own text.
            Assert.Equal("", Friendly("{0:distance}", "far"));
            Assert.Equal("cab", Friendly("{0:anything}", new StringBuilder("cab")));
        }

        [Fact]
        public void DataConvertGivesTheDefaultForDBNullAndDBNullForTheDefault()
        {
            byte[] none = new byte[0];

            Assert.Equal(-1L, DataConvert.ToLong(DBNull.Value, -1));
            Assert.Equal(42L, DataConvert.ToLong(42, -1));
            Assert.Equal(DateTime.MinValue, DataConvert.ToDateTime(DBNull.Value, DateTime.MinValue));
            Assert.Equal("none", DataConvert.ToString(DBNull.Value, "none"));
            // Assert.Same shows that the default array itself comes back.
            Assert.Same(none, DataConvert.ToByteArray(DBNull.Value, none));
            // The From methods go the other way: a value equal to the given default is stored as
            // DBNull.
            Assert.Equal(DBNull.Value, DataConvert.FromInt(0, 0));
            Assert.Equal(5, DataConvert.FromInt(5, 0));
            Assert.Equal(DBNull.Value, DataConvert.FromString("", ""));
        }

        [Fact]
        public void XmlHelperFallsBackToTheDefaultForMissingOrBadAttributes()
        {
            XmlNode taxi = Taxi();

            Assert.Equal(12, XmlHelper.GetAttribute(taxi, "id", -1));
            // Attribute names are case-sensitive, so ID does not find the id attribute.
            Assert.Equal(-1, XmlHelper.GetAttribute(taxi, "ID", -1));
            Assert.True(XmlHelper.GetAttribute(taxi, "meter", false));
            // Text that cannot be parsed gives back the default, so reading four as a bool returns
            // the true passed in.
            Assert.True(XmlHelper.GetAttribute(taxi, "seats", true));
            Assert.Equal(1.5, XmlHelper.GetAttribute(taxi, "rate", 0.0));
            Assert.Equal(-2.0, XmlHelper.GetAttribute(taxi, "tariff", -2.0));
            Assert.Equal(3m, XmlHelper.GetAttribute(taxi, "tariff", 3m));
            Assert.Null(XmlHelper.GetAttribute(taxi, "driver", (string)null));
        }
    }
}

/*
 * Drives GPSModel through a fake serial link that feeds NMEA text in small pieces, so the model
 * must rejoin sentences split across receive calls. Tests check the parsed RMC position, speed,
 * time and mode, and the satellite count taken from a GGA sentence. They also cover the signs of
 * south and west coordinates, dropping sentences with bad checksums, and ValidChanged on each fix
 * change. The last test checks that a sentence which fails to parse raises Error while later
 * sentences are still read.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MelbeMex.Sys.GPS;
using MelbeMex.Sys.IO.Serial;
using Xunit;

namespace MelbeMex.Sys.Tests
{
    public class GPSModelTests
    {
        /// <summary>
        /// The serial link a caller hands to GPSModel; the test plays the receiver's bytes into it.
        /// </summary>
        private class FakeSerialIO : ISerialIO
        {
            public SerialIORxHandler RxHandler { get; set; }
            public SerialIOErrorHandler ErrorHandler { get; set; }
            public void TxBytes(byte[] data) { }
            public void Dispose() { }

            /// <summary>
            /// Splits the ASCII bytes into pieces of pieceSize, with a shorter last piece, and
            /// hands them to RxHandler in order; RxHandler must be assigned before Feed is called.
            /// </summary>
            public void Feed(string text, int pieceSize)
            {
                byte[] bytes = Encoding.ASCII.GetBytes(text);
                for (int i = 0; i < bytes.Length; i += pieceSize)
                {
                    byte[] piece = new byte[System.Math.Min(pieceSize, bytes.Length - i)];
                    Array.Copy(bytes, i, piece, 0, piece.Length);
                    RxHandler(this, piece);
                }
            }
        }

        /// <summary>
        /// Each checksum must match its sentence, or the model drops the sentence.
        /// </summary>
        private const string Rmc = "$GPRMC,123519.5,A,4807.038,N,01131.000,W,022.4,084.4,140326,003.1,W,A*03\r\n";
        private const string Gga = "$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47\r\n";
        private const string RmcNoFix = "$GPRMC,123520.25,V,,,,,,,140326,,,N*7F\r\n";
        private const string RmcSouth = "$GPRMC,123521,A,3352.000,S,15112.000,E,010.0,180.0,150326,,,D*64\r\n";

        [Fact]
        public void NmeaFedInPiecesGivesPositionTimeAndSatellites()
        {
            FakeSerialIO serial = new FakeSerialIO();
            GPSModel model = new GPSModel(serial);
            int received = 0;
            model.GPRMCReceived += (sender, position) => received++;

            // Seven-byte pieces split both sentences, and the line ending between them, across
            // several receive calls.
            serial.Feed(Rmc + Gga, 7);

            GPRMCPosition p = model.Position;
            Assert.Equal(1, received);
            // 4807.038 N means 48 degrees plus 7.038 minutes, so 48 + 7.038/60 = 48.1173; a west
            // longitude comes out negative.
            Assert.Equal(48.1173, p.Latitude.DegreesDecimalMinutes, 4);
            Assert.Equal(GPSAxis.CardinalPoint.North, p.Latitude.Direction);
            Assert.Equal(-(11 + 31 / 60.0), p.Longitude.DegreesDecimalMinutes, 6);
            Assert.Equal(22.4, p.SpeedAsKnots, 6);
            // Knots convert to km/h by multiplying by 1.852.
            Assert.Equal(22.4 * 1.852, p.SpeedAsKmh, 6);
            Assert.Equal(84.4, p.Heading, 6);
            // The time field 123519.5 gives 12:35:19 and 500 ms, and the date comes from the
            // ddmmyy field.
            Assert.Equal(new[] { 2026, 3, 14, 12, 35, 19, 500 },
                new[] { p.Year, p.Month, p.Day, p.Hour, p.Minute, p.Second, p.Millisecond });
            Assert.Equal(3.1, p.MagneticVariation, 6);
            Assert.Equal(GPSAxis.CardinalPoint.West, p.MagneticVariationDirection);
            Assert.Equal(GPRMCPosition.ModeIndicatorTypes.Autonomous, p.ModeIndicator);
            // The satellite count comes from the GGA sentence; everything else comes from RMC.
            Assert.Equal(8u, p.SatelliteCount);
        }

        [Fact]
        public void FractionOfSecondsIsScaledByItsDigits()
        {
            FakeSerialIO serial = new FakeSerialIO();
            GPSModel model = new GPSModel(serial);

            // Both .50 and .5 give 500 ms because the fraction is divided by ten to the power of
            // its digit count; a time with no fraction gives 0.
            serial.Feed("$GPRMC,123519.50,A,4807.038,N,01131.000,W,022.4,084.4,140326,003.1,W,A*33\r\n", 100);
            Assert.Equal(500, model.Position.Millisecond);
            serial.Feed(RmcSouth, 100);
            Assert.Equal(0, model.Position.Millisecond);
        }

        [Fact]
        public void SouthAndEastSignsAndDifferentialMode()
        {
            FakeSerialIO serial = new FakeSerialIO();
            GPSModel model = new GPSModel(serial);

            // The later south sentence replaces the first fix: a south latitude is negative, an
            // east longitude positive, and mode D maps to Differential.
            serial.Feed(Rmc + RmcSouth, 5);

            GPRMCPosition p = model.Position;
            Assert.Equal(-(33 + 52 / 60.0), p.Latitude.DegreesDecimalMinutes, 6);
            Assert.Equal(GPSAxis.CardinalPoint.South, p.Latitude.Direction);
            Assert.Equal(151 + 12 / 60.0, p.Longitude.DegreesDecimalMinutes, 6);
            Assert.Equal(GPRMCPosition.ModeIndicatorTypes.Differential, p.ModeIndicator);
        }

        [Fact]
        public void BadChecksumIsDropped()
        {
            FakeSerialIO serial = new FakeSerialIO();
            GPSModel model = new GPSModel(serial);
            List<string> raw = new List<string>();
            List<string> nmea = new List<string>();
            model.RawValue += (sender, value) => raw.Add(value);
            model.NMEARawValue += (sender, value) => nmea.Add(value);

            // The RMC sentence carries a wrong checksum and the GGA sentence has none at all.
            serial.Feed(Rmc.Replace("*03", "*04") + Gga.Replace("*47", "") , 9);

            // RawValue fires for every sentence received, but NMEARawValue only for those that
            // pass the checksum. Since none pass, the position keeps Fix -1 and zero satellites.
            Assert.Equal(2, raw.Count);
            Assert.Empty(nmea);
            Assert.Equal(-1, model.Position.Fix);
            Assert.Equal(0u, model.Position.SatelliteCount);
        }

        [Fact]
        public void ValidChangedIsRaisedOnEachFixChange()
        {
            FakeSerialIO serial = new FakeSerialIO();
            GPSModel model = new GPSModel(serial);
            List<int> fixes = new List<int>();
            model.ValidChanged += (sender, position) => fixes.Add(position.Fix);

            // Fix starts at -1, so the first valid RMC raises 1; a repeat of the same state raises
            // nothing, V gives 0, and A gives 1 again.
            serial.Feed(Rmc + Rmc + RmcNoFix + RmcNoFix + RmcSouth, 11);

            Assert.Equal(new[] { 1, 0, 1 }, fixes);
        }

        [Fact]
        public void TruncatedSentenceIsReportedAsErrorAndReadingGoesOn()
        {
            FakeSerialIO serial = new FakeSerialIO();
            GPSModel model = new GPSModel(serial);
            string message = null;
            model.Error += (sender, text, ex) => message = text;
            string truncated = "$GPRMC,123519,A,4807.038,N";
            // A correct checksum lets the cut-off sentence through the checksum test, so it fails
            // in parsing instead.
            truncated += "*" + GPSModel.CalculateNMEACheckSum(truncated).ToString("X2") + "\r\n";

            serial.Feed(truncated + RmcSouth, 6);

            // The error text names the read callback, and the south sentence that follows is still
            // parsed.
            Assert.Equal("GPSReadCallback", message);
            Assert.Equal(GPSAxis.CardinalPoint.South, model.Position.Latitude.Direction);
        }
    }
}

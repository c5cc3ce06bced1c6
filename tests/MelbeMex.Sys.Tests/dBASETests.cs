/*
 * Checks the dBASE reading classes against files built byte by byte in memory. Dbf lays out a
 * dBASE III file from field definitions and text records. TaxiFile uses it for a five-field sample
 * with one normal, one deleted and one blank record. dBASELoader reads a temporary file and loads
 * every record at once into a dBASEDataSet. dBASEReader steps through a stream one record at a
 * time and also acts as an IContextProvider for the current record.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using MelbeMex.Sys.ContextProvider;
using MelbeMex.Sys.IO.dBASE;
using Xunit;

namespace MelbeMex.Sys.Tests
{
    public class dBASETests
    {
        /// <summary>
        /// Name, type letter, width and decimal count of each field, kept as strings that Dbf
        /// parses.
        /// </summary>
        private static readonly string[][] TaxiFields =
        {
            new[] { "NAME", "C", "10", "0" },
            new[] { "SEATS", "N", "3", "0" },
            new[] { "FARE", "N", "7", "2" },
            new[] { "RATE", "F", "8", "3" },
            new[] { "JOINED", "D", "8", "0" }
        };

        /// <summary>
        /// dBASE III: 32-byte header, 32-byte field descriptors, 0x0D, records led by ' ' or '*'.
        /// </summary>
        private static byte[] Dbf(string[][] fields, params string[][] records)
        {
            // One leading byte for the deletion flag plus every field width; for TaxiFields this
            // is 1+10+3+7+8+8 = 37.
            int recordLength = 1 + fields.Sum(f => int.Parse(f[2]));
            byte[] header = new byte[32];
            // Version 3, then year since 1900, month and day of the last change.
            new byte[] { 0x03, 126, 3, 14 }.CopyTo(header, 0);
            // Record count as four bytes at offset 4; header and record lengths follow as two-byte
            // values at offsets 8 and 10.
            BitConverter.GetBytes(records.Length).CopyTo(header, 4);
            // Header length counts the 32-byte header, one 32-byte descriptor per field and the
            // 0x0D terminator: 193 for five fields.
            BitConverter.GetBytes((short)(32 + 32 * fields.Length + 1)).CopyTo(header, 8);
            BitConverter.GetBytes((short)recordLength).CopyTo(header, 10);
            // Driver ID byte, read back as DriverID.
            header[29] = 0x57;

            MemoryStream file = new MemoryStream();
            file.Write(header, 0, 32);
            foreach (string[] f in fields)
            {
                byte[] descriptor = new byte[32];
                // Each descriptor holds the name at offset 0, the type letter at 11, the width at
                // 16 and the decimal count at 17.
                Encoding.ASCII.GetBytes(f[0]).CopyTo(descriptor, 0);
                descriptor[11] = (byte)f[1][0];
                descriptor[16] = byte.Parse(f[2]);
                descriptor[17] = byte.Parse(f[3]);
                file.Write(descriptor, 0, 32);
            }
            file.WriteByte(0x0D);
            foreach (string[] r in records)
            {
                // Deleted records start with '*', all others with a space.
                file.WriteByte(r[0] == "*" ? (byte)0x2A : (byte)0x20);
                for (int i = 0; i < fields.Length; i++)
                {
                    int length = int.Parse(fields[i][2]);
                    // Character fields are left-aligned and all others right-aligned. Writing
                    // exactly length bytes cuts off anything longer, and an empty value becomes
                    // all spaces.
                    string value = fields[i][1] == "C" ? r[i + 1].PadRight(length) : r[i + 1].PadLeft(length);
                    file.Write(Encoding.ASCII.GetBytes(value), 0, length);
                }
            }
            // 0x1A marks the end of the file after the last record.
            file.WriteByte(0x1A);
            return file.ToArray();
        }

        private static byte[] TaxiFile()
        {
            // Carol's empty values become blanks, which the tests expect to read as zero or
            // DateTime.MinValue.
            return Dbf(TaxiFields,
                new[] { " ", "Alice", "4", "12.50", "3.125", "20240229" },
                new[] { "*", "Bob", "2", "7.00", "1.000", "20231231" },
                new[] { " ", "Carol", "", "", "", "" });
        }

        [Fact]
        public void LoadFileReadsHeaderFieldsTypedValuesAndDeletedState()
        {
            // A real file is needed because the loader works from a path and the dump names the
            // file.
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(path, TaxiFile());

                dBASEDataSet data = new dBASELoader(path).LoadFile(path);

                dBASEHeader h = data.Header;
                dBASEFields f = data.Fields;
                // Header length 193 and record length 37, matching what Dbf wrote.
                Assert.Equal(new[] { 3, 3, 32 + 5 * 32 + 1, 1 + 10 + 3 + 7 + 8 + 8, 0x57 },
                    new[] { h.Version, h.RecordCount, h.HeaderLength, h.RecordLength, h.DriverID });
                Assert.Equal(new DateTime(2026, 3, 14), h.LastModified);
                // N with no decimals maps to Int32 and N with decimals to Double; F maps to Double
                // and D to Date.
                Assert.Equal(new[] { DbType.String, DbType.Int32, DbType.Double, DbType.Double, DbType.Date },
                    new[] { f[0].FieldType, f[1].FieldType, f[2].FieldType, f[3].FieldType, f[4].FieldType });
                Assert.Equal(new[] { 7, 2 }, new[] { f["FARE"].Length, f["FARE"].DecimalCount });

                Assert.Equal(3, data.Records.Count);
                dBASERecord alice = data.Records[0];
                Assert.Equal(dBASERecord.dBASERecordState.Valid, alice.State);
                Assert.Equal(new object[] { "Alice", 4, 12.5, 3.125, new DateTime(2024, 2, 29) },
                    new[] { alice[0], alice[1], alice[2], alice[3], alice[4] });
                // Deleted records are still loaded, marked by their state.
                Assert.Equal(dBASERecord.dBASERecordState.Deleted, data.Records[1].State);
                dBASERecord carol = data.Records[2];
                // Blank numeric fields read as zero, and a blank date as DateTime.MinValue.
                Assert.Equal(new object[] { "Carol", 0, 0.0, 0.0, DateTime.MinValue },
                    new[] { carol[0], carol[1], carol[2], carol[3], carol[4] });

                string dump = data.ToString();
                Assert.Contains(Path.GetFileName(path), dump);
                Assert.Contains("Record Count = 3", dump);
                Assert.Contains("Carol", dump);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ReaderServesTheCurrentRecordAsContextProvider()
        {
            dBASEReader reader = new dBASEReader(new MemoryStream(TaxiFile()));
            IContextProvider context = reader;

            // Contains answers from the field list, even before any record is read.
            Assert.True(context.Contains("FARE"));
            Assert.False(context.Contains("TIP"));
            Assert.True(reader.Read());
            Assert.Equal(12.5, context["FARE"]);
            Assert.True(reader.Read());
            Assert.Equal("Bob", context["NAME"]);
            // Read also returns deleted records; State tells them apart.
            Assert.Equal(dBASERecord.dBASERecordState.Deleted, reader.State);
            // Through the context, an unknown name gives null rather than throwing.
            Assert.Null(context["TIP"]);
            Assert.True(reader.Read());
            // Read returns false after the third record.
            Assert.False(reader.Read());
            reader.Close();
        }

        [Fact]
        public void DuplicateNamesAreNumberedAndTypesFollowLetterAndDecimals()
        {
            string[][] fields =
            {
                new[] { "CODE", "C", "4", "0" },
                new[] { "CODE", "C", "3", "0" },
                new[] { "CODE", "F", "4", "0" },
                new[] { "PAID", "L", "1", "0" }
            };
            // "A\0Z" puts a NUL inside a three-wide text field, and "AB" is padded to four.
            dBASEReader reader = new dBASEReader(new MemoryStream(Dbf(fields, new[] { " ", "AB", "A\0Z", "17", "T" })));

            dBASEFields f = reader.Fields;
            // Repeats of a name get (1), (2) in order of appearance, while the bare name stays
            // with the first field.
            Assert.Equal(new[] { "CODE", "CODE(1)", "CODE(2)", "PAID" }, new[] { f[0].Name, f[1].Name, f[2].Name, f[3].Name });
            // The type depends on decimals as well as the letter: F with no decimals maps to
            // Int32, and L maps to Object.
            Assert.Equal(new[] { DbType.Int32, DbType.Object }, new[] { f["CODE(2)"].FieldType, f["PAID"].FieldType });
            Assert.True(reader.Read());
            // Text loses its padding and is cut at the first NUL, and the logical field reads as
            // null.
            Assert.Equal(new object[] { "AB", "A", 17, null },
                new[] { reader["CODE"], reader["CODE(1)"], reader["CODE(2)"], reader["PAID"] });
            reader.Close();

            // A record's dump shows a null as NULL and leaves the value null.
            dBASERecord record = new dBASERecord(f);
            Assert.StartsWith("NULL", record.ToString());
            Assert.Null(record["PAID"]);
        }

        [Fact]
        public void RecordsStartAtHeaderLengthAndDecimalsReadTheSameInAnyCulture()
        {
            byte[] plain = TaxiFile();
            // 193, the offset where Dbf's records begin.
            int headerLength = 32 + 5 * 32 + 1;
            // Adds 263 zero bytes after the 0x0D terminator and raises the header length to match,
            // so records can only be found by seeking to the stated header length.
            byte[] padded = plain.Take(headerLength).Concat(new byte[263]).Concat(plain.Skip(headerLength)).ToArray();
            BitConverter.GetBytes((short)(headerLength + 263)).CopyTo(padded, 8);
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes decimals with a comma, so reading "12.50" as 12.5 shows that parsing
            // ignores the thread culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                dBASEReader reader = new dBASEReader(new MemoryStream(padded));
                Assert.True(reader.Read());
                Assert.Equal(new object[] { "Alice", 12.5, 3.125 }, new[] { reader["NAME"], reader["FARE"], reader["RATE"] });
                reader.Close();
            }
            finally
            {
                // Restores the culture so later tests on this thread are not affected.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}

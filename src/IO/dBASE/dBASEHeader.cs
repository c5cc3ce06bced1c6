/*
 * Holds the values read from the fixed block at the start of a dBASE file and renders them as
 * labelled lines for the text dump.
 */
using System;
using System.Text;

namespace MelbeMex.Sys.IO.dBASE
{
	/// <summary>
	/// Class used to store info the header of a dBASE file.
	/// </summary>

	public class dBASEHeader
	{
		public Int32 Version = 0;
        /// <summary>
        /// Stays at DateTime.MinValue until a reader fills it; the reader builds it from a year
        /// byte added to 1900, then month and day bytes.
        /// </summary>
        public DateTime LastModified = DateTime.MinValue;
		public Int32 RecordCount = 0;
		/// <summary>
		/// HeaderLength is the byte position where records begin, and RecordLength is the size of
		/// each record including its leading state byte.
		/// </summary>
		public Int32 HeaderLength = 0;
		public Int32 RecordLength = 0;
		public Int32 IncompleteTransaction = 0;
		public Int32 EncryptionFlag = 0;
		public Int32 MDXFlag = 0;
		public Int32 DriverID = 0;

		public dBASEHeader()
		{
		}

        public override string ToString()
        {
            StringBuilder summary = new StringBuilder();
            summary.Append("\r\nVersion:");
            summary.Append(this.Version);
            summary.Append("\r\nDate:");
            summary.Append(this.LastModified.ToString("yyyy/MM/dd"));
            summary.Append("\r\nRecord Count = ");
            summary.Append(this.RecordCount);
            summary.Append("\r\nHeader Bytes = ");
            summary.Append(this.HeaderLength);
            summary.Append("\r\nRecord Bytes = ");
            summary.Append(this.RecordLength);
            summary.Append("\r\nIncomplete dBase IV transaction = ");
            summary.Append(this.IncompleteTransaction);
            summary.Append("\r\ndBase IV Encryption Flag = ");
            summary.Append(this.EncryptionFlag);
            summary.Append("\r\nProduction MDX Flag = ");
            summary.Append(this.MDXFlag);
            summary.Append("\r\nLanguage Driver ID = ");
            summary.Append(this.DriverID);
            return summary.ToString();
        }
    }
}

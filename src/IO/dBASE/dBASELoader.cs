/*
 * Reads a whole dBASE file into a dataset. It opens a reader, copies the reader's header and
 * fields, then turns each record the reader steps through into a record holding that record's
 * state and one value per field.
 */
using System.IO;
using System.Text;
using System.Data;

namespace MelbeMex.Sys.IO.dBASE
{
	public class dBASELoader
	{
        string _fileName = "";
        System.Collections.Hashtable _fields = new System.Collections.Hashtable();
        byte[] _buffer = new byte[1024];

        public dBASELoader(string fileName)
        {
            _fileName = fileName;
        }
        /// <summary>
        /// Reads a single dBASE file from disk returning an 
        /// in memory version of the 
        /// data.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public dBASEDataSet LoadFile(string fileName)
        {
            dBASEDataSet dataset = new dBASEDataSet();
            dataset.FileName = fileName;
            dBASEReader reader = new dBASEReader(fileName);
            try
            {
                dataset.Header = reader.Header;
                // This must happen before any record is added, because setting Fields swaps in a
                // fresh, empty record collection.
                dataset.Fields = reader.Fields;

                while (reader.Read())
                {
                    dBASERecord record = new dBASERecord(dataset.Fields);
                    record.State = reader.State;
                    object[] values = new object[dataset.Fields.Count];
                    for (int i = 0; i < dataset.Fields.Count; i++)
                    {
                        values[i] = reader[i];
                    }
                    record.SetValues(values);
                    dataset.Records.AddRecord(record);
                }
            }
            finally
            {
                // Runs even when a value fails to parse, so the file is closed on every exit; if
                // the reader's own constructor fails, that constructor has already closed the
                // file.
                reader.Close();
            }
            return dataset;
        }

        /// <summary>
        /// Reads into a shared 1024-byte buffer, so length must not exceed 1024, and returns the
        /// ASCII text before the first zero byte; bytes 'A', 'B', 0, 'C' with length 4 give "AB".
        /// </summary>
        public string ReadString(Stream stream, int length)
        {
            stream.Read(_buffer, 0, length);
            int cnt = 0;
            for(; cnt<length; cnt++)
			{
			    if( _buffer[cnt] == 0)
                {
                    break;
                }
			}
            return Encoding.ASCII.GetString(_buffer, 0, cnt);
        }
	}
}

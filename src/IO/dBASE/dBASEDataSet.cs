/*
 * Holds one dBASE table in memory: its header, its field definitions and the records built against
 * those fields. The record collection is created with the same field collection, so records and
 * fields stay paired, and FileName serves only as the title of the text dump.
 */
using System.IO;
using System.Text;


namespace MelbeMex.Sys.IO.dBASE
{
	public class dBASEDataSet
	{
        private dBASEFields _fields;
        private dBASERecords _records;
		
		public string FileName = "";
		public dBASEHeader Header = new dBASEHeader();
		
		public dBASEDataSet()
		{
		    _fields = new dBASEFields();
            _records = new dBASERecords(_fields);
		}

		public dBASEFields Fields
		{   
            get { return _fields; }
            // Assigning new fields replaces the record collection with an empty one bound to them,
            // so any records added earlier are dropped; fields must be set before records are
            // added.
            set 
            { 
                _fields = value;
                if( _records != null )
                {
                    _records = new dBASERecords(_fields);
                }
            }
		}

        public dBASERecords Records
        {
            get { return _records; }
        }

        /// <summary>
        /// Render the contents of the DBASE file to a string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder buff = new StringBuilder();
            buff.Append(string.Format("=============== {0} ====================\r\n", Path.GetFileName(FileName)));
            buff.Append(this.Header.ToString());
            buff.Append(this.Fields.ToString());
            buff.Append(this.Records.ToString());
            return buff.ToString();
        }
	}
}

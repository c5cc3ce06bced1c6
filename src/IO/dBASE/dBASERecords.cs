/*
 * Keeps records in the order added and renders them as a text table: one line of field names, then
 * one line per record.
 */
using System.Text;

namespace MelbeMex.Sys.IO.dBASE
{
	public class dBASERecords
	{
        dBASEFields _fields;
        System.Collections.ArrayList _records = new System.Collections.ArrayList();

        public dBASERecords(dBASEFields fields)
        {
            // The fields are used only to draw the name line and should be the same collection the
            // records were built with.
            _fields = fields;
        }

        public void AddRecord(dBASERecord record)
        {
            _records.Add(record);
        }

        public int Count
        {
            get
            {
                return _records.Count;
            }
        }

        public dBASERecord this[int index]
        {
            get 
            {
                return (dBASERecord) _records[index];
            }
        }

        public override string ToString()
        {
            StringBuilder buff = new StringBuilder();
            buff.Append("\r\n=============== Records ====================\r\n");
            for (int i = 0; i < _fields.Count; i++)
            {
                dBASEFieldDescriptor fieldDef = _fields[i];
                // Names are padded to the field's width plus 10, the same rule each record uses
                // for its values, so the columns align.
                buff.Append(fieldDef.Name.PadRight(fieldDef.Length+10,' '));
            }

            for (int i = 0; i < _records.Count; i++)
            {
                buff.Append("\r\n");
                dBASERecord rec = (dBASERecord)_records[i];
                buff.Append(rec.ToString());
            }
            return buff.ToString();
        }
	}
}

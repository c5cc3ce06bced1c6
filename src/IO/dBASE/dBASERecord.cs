/*
 * Holds one record's state and field values, in the same order as the shared field collection, and
 * lets callers read or write a value by position or by field name.
 */
using System;
using System.Text;

namespace MelbeMex.Sys.IO.dBASE
{
    public class dBASERecord
    {
        /// <summary>
        /// These values match the first byte of each record as the reader reads it.
        /// </summary>
        public enum dBASERecordState : byte
        {
            Valid = 0x20,
            Deleted = 0x2A,
        }
        dBASEFields _fields;
        object[] _values = null;

        public dBASERecordState State = dBASERecordState.Valid;

        public dBASERecord(dBASEFields fields)
        {
            _fields = fields;
            _values = new object[fields.Count];
        }


        public void SetValues(object[] values)
        {
            // Stores the given array itself in place of the one sized in the constructor, so later
            // changes made through either reference show in both.
            _values = values;
        }

        public object this[int index]
        {
            get
            {
                return _values[index];
            }
            set
            {
                _values[index] = value;
            }
        }

        public object this[string fieldName]
        {
            get
            {
                // The name must be a defined field, including any numbered suffix given to a
                // duplicate, because the descriptor's Index picks the slot.
                dBASEFieldDescriptor field = _fields[fieldName];
                return _values[field.Index];
            }
            set
            {
                dBASEFieldDescriptor field = _fields[fieldName];
                _values[field.Index] = value;
            }
        }

        public override string ToString()
        {
            StringBuilder buff = new StringBuilder();

            for (int i = 0; i < _fields.Count; i++)
            {
                dBASEFieldDescriptor fieldDef = _fields[i];
                object value = _values[i];
                if (value == null)
                {
                    value = "NULL";
                }

                // Each value is padded to the field's width plus 10 so that it lines up under the
                // names written by the records collection; a null value shows as NULL.
                buff.Append(value.ToString().PadRight(fieldDef.Length + 10, ' '));
            }
            return buff.ToString();
        }
    }
}

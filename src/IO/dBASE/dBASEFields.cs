/*
 * Keeps field descriptors both in file order and by name, so a lookup by position and a lookup by
 * name return the same object. Adding a field writes its position onto the descriptor, and readers
 * and records use that position to find the field's value. The descriptor type carries the width,
 * decimal count and flag values read from each field definition.
 */
using System;
using System.Text;
using System.Data;
using System.Collections;

namespace MelbeMex.Sys.IO.dBASE
{
	public class dBASEFields
	{
        /// <summary>
        /// Order matters because a field's byte offset within a record is the sum of the widths of
        /// all fields before it.
        /// </summary>
        private System.Collections.ArrayList _fieldList = new ArrayList();
        private System.Collections.Hashtable _fieldIndex = new Hashtable();

 		public dBASEFields()
		{
		}

        public void AddFieldDefinition(dBASEFieldDescriptor fieldDefinition)
        {
            // ArrayList.Add returns the new item's position, so the first field gets 0, the second
            // 1, and so on. Hashtable.Add throws on a name already present, which is why the
            // reader makes repeated names unique before calling this.
            fieldDefinition.Index = _fieldList.Add(fieldDefinition);
            _fieldIndex.Add(fieldDefinition.Name, fieldDefinition);
        }

        public int Count
        {
            get
            {
                return _fieldList.Count;
            }
        }
        public bool FieldExists(string name)
        { 
            return _fieldIndex.Contains(name);
        }

        public dBASEFieldDescriptor GetField(int index)
        {
            return (dBASEFieldDescriptor) _fieldList[index];
        }
        public dBASEFieldDescriptor GetField(string fieldName)
        {
            // A name that was never added gives null rather than throwing.
            return (dBASEFieldDescriptor) _fieldIndex[fieldName];
        }

        public dBASEFieldDescriptor this[int index]
        {
            get { return GetField(index); }
        }

        public dBASEFieldDescriptor this[string fieldName]
        {
            get { return GetField(fieldName); }
        }


        public override string ToString()
        {
            StringBuilder fieldBuffer = new StringBuilder();
            fieldBuffer.Append("\r\n=============== Fields ====================");
            for (int i = 0; i < _fieldList.Count; i++)
            {
                fieldBuffer.Append("\r\n=============== Field ====================\r\n");

                dBASEFieldDescriptor fieldDef = (dBASEFieldDescriptor)_fieldList[i];
                fieldBuffer.Append(fieldDef.ToString());
            }  
            return fieldBuffer.ToString();
        }
	}
	
	public class dBASEFieldDescriptor
	{
        public DbType FieldType = DbType.String;
        public string Name = "";
        /// <summary>
        /// Length is the field's width in bytes within each record; for numeric fields,
        /// DecimalCount decides whether the reader treats values as floating point or as integers.
        /// </summary>
        public int Length;
        public int DecimalCount;
        public int WorkAreaID;
        public int SetFieldsFlag;
        public int NextautoIncrement;
        public int IndexFieldFlag;
        public int Index;

		public dBASEFieldDescriptor()
		{
		}

        public override string ToString()
        {
            StringBuilder fieldBuffer = new StringBuilder();
            fieldBuffer.Append("\r\nName=");
            fieldBuffer.Append(this.Name);
            fieldBuffer.Append("\r\nFieldType=");
            fieldBuffer.Append(this.FieldType);
            fieldBuffer.Append("\r\nLength=");
            fieldBuffer.Append(this.Length);
            fieldBuffer.Append("\r\nDecimalCount=");
            fieldBuffer.Append(this.DecimalCount);
            fieldBuffer.Append("\r\nWorkAreaID=");
            fieldBuffer.Append(this.WorkAreaID);
            fieldBuffer.Append("\r\nSetFieldsFlag=");
            fieldBuffer.Append(this.SetFieldsFlag);
            fieldBuffer.Append("\r\nNextautoIncrement=");
            fieldBuffer.Append(this.NextautoIncrement);
            fieldBuffer.Append("\r\nIndexFieldFlag=");
            fieldBuffer.Append(this.IndexFieldFlag);
            return fieldBuffer.ToString();
        }


	}
}

/*
 * Parses a dBASE file from a stream. The constructors read the header and the field definitions
 * immediately, which leaves the stream at the first record. Each Read call then pulls the next
 * whole record into a buffer, and GetValue and the indexers decode one field from that buffer by
 * adding up the widths of the fields before it. The same lookups are exposed through the context
 * provider interface, whose setter does nothing. Records can only be reached in file order.
 */
using System;
using System.IO;
using System.Text;
using System.Data;
using MelbeMex.Sys.ContextProvider;

namespace MelbeMex.Sys.IO.dBASE
{
    public class dBASEReader : IContextProvider
    {
        private Stream _stream;
        private dBASEHeader _header;
        private dBASEFields _fields;
        private byte[] _buffer;
        private string _fileName = "";
        /// <summary>
        /// Starts at -1 so the first Read moves to record 0.
        /// </summary>
        private int _currentRecord = -1;
        private object _syncRoot = new Object();

         /// <summary>
         /// If parsing throws here, the caller's stream stays open; Close closes it either way.
         /// </summary>
         public dBASEReader(Stream stream)
        {
            _fileName = "";
            _stream = stream;
            LoadHeader();
            LoadFieldDefinitions();
        }

        public dBASEReader(String fileName)
        {
            _fileName = fileName;
            _stream = new FileStream(_fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            try
            {
                LoadHeader();
                LoadFieldDefinitions();
            }
            catch
            {
                // If the header or field definitions fail to parse, the file opened above is
                // closed before the exception propagates, because no reader object reaches the
                // caller to be closed.
                _stream.Close();
                throw;
            }
        }
        public void Close()
        {
            _stream.Close();
        }

        public dBASEHeader Header
        {
            get 
            {
                return _header;
            }
        }

        public dBASEFields Fields
        {
            get
            {
                return _fields;
            }

        }

        protected void LoadHeader()
        {
            _header = new dBASEHeader();
            _header.Version = _stream.ReadByte();
            // The year byte is added to 1900; a month or day byte that is 0 or out of range makes
            // the DateTime constructor throw.
            _header.LastModified = new DateTime(1900 + _stream.ReadByte(), _stream.ReadByte(), _stream.ReadByte());
            _header.RecordCount = Read4ByteInteger(_stream);
            // Multi-byte integers are little-endian: bytes 0x41, 0x01 give 0x41 + (0x01 << 8) =
            // 321.
            _header.HeaderLength = Read2ByteInteger(_stream);
            _header.RecordLength = Read2ByteInteger(_stream);
            _stream.ReadByte();
            _stream.ReadByte();
            _header.IncompleteTransaction = _stream.ReadByte();
            _header.EncryptionFlag = _stream.ReadByte();
            // Together with the other reads, this method consumes exactly 32 bytes, and the skip
            // loop after the field definitions relies on that count.
            for (int i = 0; i < 12; i++)
			{
			    _stream.ReadByte();
			}
            _header.MDXFlag = _stream.ReadByte();
            _header.DriverID = _stream.ReadByte();
            _stream.ReadByte();
            _stream.ReadByte();
        }
        
        
        protected void LoadFieldDefinitions()
        {
            _fields = new dBASEFields();
            // The first byte of each 32-byte definition also serves as the check for the 0x0D byte
            // that ends the list, so it is read ahead and then placed into the name buffer.
            int fieldNameFirstChar = _stream.ReadByte();
            while (fieldNameFirstChar != 0x0D)
            {
                dBASEFieldDescriptor fieldDef = new dBASEFieldDescriptor();

                byte[] fieldName = new byte[11];
                fieldName[0] = Convert.ToByte(fieldNameFirstChar);
                _stream.Read(fieldName, 1, 10);
                // Names occupy 11 zero-padded bytes; the count stops at the first zero, so "ID"
                // followed by nine zero bytes becomes the two-character name ID.
                int cnt = 0;
                for( ; cnt<fieldName.Length; cnt++)
				{
				    if( fieldName[cnt] == 0)
                    {
                        break;
                    }
				}
                
                fieldDef.Name = System.Text.Encoding.ASCII.GetString(fieldName, 0, cnt);

                string uniqueName = fieldDef.Name;
                int duplicateCount = 1;
                // Repeated names get a numbered suffix so the by-name table accepts them: a second
                // NAME becomes NAME(1), and a third, finding NAME and NAME(1) taken, becomes
                // NAME(2).
                while( _fields.FieldExists(uniqueName) )
                {
                    uniqueName = string.Format( "{0}({1})", fieldDef.Name, duplicateCount++);
                }
                
                fieldDef.Name = uniqueName;

                char dataType = (char) _stream.ReadByte();
                _stream.ReadByte();
                _stream.ReadByte();
                _stream.ReadByte();
                _stream.ReadByte();
                fieldDef.Length = _stream.ReadByte();

                fieldDef.DecimalCount = _stream.ReadByte();
                // C maps to String and D to Date; F and N map to Double when they have decimals
                // and to Int32 otherwise; any other code maps to Object, whose values GetValue
                // returns as null.
                switch (dataType)
                {
                    case 'C' :
                        fieldDef.FieldType = DbType.String;
                        break;
                    case 'F' :
                        if (fieldDef.DecimalCount > 0)
                        {
                            fieldDef.FieldType = DbType.Double;
                        }
                        else
                        {
                            fieldDef.FieldType = DbType.Int32;
                        }
                        break;
                    case 'N' :
                        if (fieldDef.DecimalCount > 0)
                        {
                            fieldDef.FieldType = DbType.Double;
                        }
                        else
                        {
                            fieldDef.FieldType = DbType.Int32;
                        }
                        break;
                    case 'D' :
                        fieldDef.FieldType = DbType.Date;
                        break;
                    default :
                        fieldDef.FieldType = DbType.Object;
                        break;
                } 
                

                // The remaining reserved and flag bytes are read so that the stream stays aligned
                // on the next 32-byte definition.
                _stream.ReadByte();
                _stream.ReadByte();
                fieldDef.WorkAreaID = _stream.ReadByte();
                _stream.ReadByte();
                _stream.ReadByte();
                fieldDef.SetFieldsFlag = _stream.ReadByte();
                _stream.ReadByte();
                _stream.ReadByte();
                _stream.ReadByte();
                _stream.ReadByte();
                _stream.ReadByte();
                _stream.ReadByte();
                _stream.ReadByte();
                fieldDef.IndexFieldFlag = _stream.ReadByte();
                
                // Add the field to the list of known fields.
                // This will also add it to the list of known fields by index.
                _fields.AddFieldDefinition(fieldDef);
                
                fieldNameFirstChar = _stream.ReadByte();
            }
            // Records start at HeaderLength, which may count bytes after the terminator.
            for (int i = 32 + 32 * _fields.Count + 1; i < _header.HeaderLength; i++)
            {
                // With three fields, 32 + 96 + 1 = 129 bytes have been consumed, so a HeaderLength
                // of 130 skips one more byte and the stream lands on the first record.
                _stream.ReadByte();
            }
        }

        public bool Read()
        {
            // The counter keeps advancing past the end, so further calls keep returning false. A
            // fresh RecordLength buffer is allocated for each record, and State and GetValue are
            // meaningful only after Read has returned true.
            _currentRecord++;
            if (_currentRecord < _header.RecordCount)
            {
                _buffer = new byte[_header.RecordLength];
                _stream.Read(_buffer, 0, _header.RecordLength);
                return true;
            }
            else
            {
                return false;
            }
        }

        public object GetValue(string name)
        {
            dBASEFieldDescriptor fieldDef = _fields[name];
            // An unknown name returns null instead of throwing.
            if (fieldDef != null)
            {
                return GetValue(fieldDef.Index);
            }
            return null;
        }

        public object this[int index]
        {
            get
            {
                return GetValue(index);
            }
        }

        public object this[string name]
        {
            get
            {
                return GetValue(name);
            }
        }

        public dBASERecord.dBASERecordState State
        {
            // Casts the record's first byte to the enum; a byte matching neither Valid nor Deleted
            // still casts, as an unnamed value.
            get { return (dBASERecord.dBASERecordState)_buffer[0]; }
        }


        
        public object GetValue(int index)
        {
            dBASEFieldDescriptor fieldDef = _fields[index];
            return GetValue(fieldDef);
        }

        
        private string ReadString(int offset, int length)
        {
            int i;
            // Stops at a zero byte within the field and trims surrounding whitespace, so a 10-byte
            // field holding "  42" followed by spaces reads as "42".
            for(i=offset; i<offset+length; i++)
            {
                if( _buffer[i] == 0)
                {
                    break;
                }
            }
            return Encoding.ASCII.GetString(_buffer, offset, i - offset).Trim();
        }


        private Int32 Read2ByteInteger(Stream stream)
        {
            int result = stream.ReadByte();
            result = result + (stream.ReadByte() << 8);
            return result;
        }
        private Int32 Read4ByteInteger(Stream stream)
        {
            int result = stream.ReadByte();
            result = result + (stream.ReadByte() << 8);
            result = result + (stream.ReadByte() << 16);
            result = result + (stream.ReadByte() << 24);
            return result;
        }
        private object GetValue(dBASEFieldDescriptor field)
        {
            // Offset 1 skips the state byte, and each earlier field's width is added on, so with
            // widths 10, 8 and 5 the third field starts at 1 + 10 + 8 = 19.
            int start = 1;
            for (int i = 0; i < field.Index; i++)
            {
                start+= _fields[i].Length;
            }
            
            // Loop through the fields and get to the field offset in the buffer.
            
            object result = null;
            switch (field.FieldType)
            {
                case DbType.String :
                    result = ReadString(start, field.Length);
                    break;
                case DbType.Double :
                    string strdouble = ReadString(start, field.Length);
                    // Blank numeric fields read as 0.0 or 0; non-blank text that is not a number
                    // makes Parse throw.
                    if (strdouble == "") {
                        result = 0.0;
                    } else {
                        result = double.Parse(strdouble, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    break;
                case DbType.Int32 :
                    string strint = ReadString(start, field.Length);
                    if (strint == "") {
                        result = 0;
                    } else {
                        result = int.Parse(strint);
                    }
                    break;
                case DbType.Date :
                    string strdate = ReadString(start, field.Length);
                    if (strdate.Length == 0)
                    {
                        result = DateTime.MinValue;
                    }
                    else
                    {
                        // Dates are eight digits, year then month then day, so the substrings at
                        // 0, 4 and 6 pick them out; a blank date gives DateTime.MinValue.
                        int year = int.Parse(strdate.Substring(0, 4));
                        int month = int.Parse(strdate.Substring(4, 2));
                        int day = int.Parse(strdate.Substring(6, 2));
                        result = new DateTime(year, month, day);
                    }
                    break;

                default :
                    break;
            }
            return result;
        }

        #region Register Change

        public void RegisterChange(string path)
        {
            // Raises Change only when a handler is attached.
            if (this.Change != null)
            {
                this.Change(this, path);
            }
        }

        #endregion

        #region IContextProvider Members

        object IContextProvider.this[string path]
        {
            get { return this[path]; }
            // Writes through the provider interface are ignored.
            set { }
        }

        public bool Contains(string path)
        {
            // True only for a field name known to this file, including suffixed duplicates.
            return _fields[path] != null;
        }

        public object SyncRoot
        {
            get
            {
                return _syncRoot;
            }
        }

        public event ContextProviderChangedDelegate Change;

        #endregion
    }
}

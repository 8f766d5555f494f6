// Stand-in for the ADODB COM library: an in-memory recordset with the members that
// Export.ConvertToRecordset calls, read back by the Excel stand-in's CopyFromRecordset.
using System.Collections.Generic;

namespace ADODB
{
    public enum CursorLocationEnum { adUseClient = 3 }
    public enum CursorTypeEnum { adOpenStatic = 3 }
    public enum LockTypeEnum { adLockOptimistic = 3 }
    public enum FieldAttributeEnum { adFldUnspecified = -1, adFldIsNullable = 32 }

    public enum DataTypeEnum
    {
        adTinyInt = 16, adSmallInt = 2, adInteger = 3, adBigInt = 20, adUnsignedTinyInt = 17,
        adUnsignedSmallInt = 18, adUnsignedInt = 19, adUnsignedBigInt = 21, adSingle = 4, adDouble = 5,
        adCurrency = 6, adBoolean = 11, adDate = 7, adChar = 129, adVarChar = 200
    }

    public class Recordset
    {
        internal List<object[]> Rows = new List<object[]>();

        public Recordset()
        {
            Fields = new Fields(this);
        }

        public CursorLocationEnum CursorLocation { get; set; }
        public Fields Fields { get; private set; }

        public void Open(object Source, object ActiveConnection, CursorTypeEnum CursorType, LockTypeEnum LockType, int Options)
        {
        }

        /// <summary>
        /// This stub ignores FieldList and Values and only adds an empty row, whereas ADODB's
        /// AddNew also assigns the given values to the new record.
        /// </summary>
        public void AddNew(object FieldList, object Values)
        {
            Rows.Add(new object[Fields.Count]);
        }
    }

    public class RecordsetClass : Recordset
    {
    }

    public class Fields
    {
        private Recordset _recordset;
        private List<Field> _fields = new List<Field>();

        internal Fields(Recordset recordset)
        {
            _recordset = recordset;
        }

        public int Count
        {
            get { return _fields.Count; }
        }

        public Field this[int Index]
        {
            get { return _fields[Index]; }
        }

        /// <summary>
        /// Only the field's position is kept here; Name, Type, DefinedSize and Attrib are ignored,
        /// unlike ADODB, which gives the new field that name and type.
        /// </summary>
        public void Append(string Name, DataTypeEnum Type, int DefinedSize, FieldAttributeEnum Attrib, object FieldValue)
        {
            _fields.Add(new Field(_recordset, _fields.Count));
        }
    }

    /// <summary>
    /// A column of the recordset; its Value is that column of the current (last added) row.
    /// </summary>
    public class Field
    {
        private Recordset _recordset;
        private int _index;

        internal Field(Recordset recordset, int index)
        {
            _recordset = recordset;
            _index = index;
        }

        public object Value
        {
            get { return _recordset.Rows[_recordset.Rows.Count - 1][_index]; }
            set { _recordset.Rows[_recordset.Rows.Count - 1][_index] = value; }
        }
    }
}

// Stand-in for the CAD host's database API: a drawing's objects, transactions, the block lookup
// action with its table and the engine's checks on a table, and the cell types of data links.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode
    {
        ForRead,
        ForWrite
    }

    /// <summary>
    /// Names an object of a database by its number; the default value is null.
    /// </summary>
    public struct ObjectId
    {
        private readonly Database mDatabase;
        private readonly int mNumber;

        internal ObjectId(Database database, int number)
        {
            mDatabase = database;
            mNumber = number;
        }

        public bool IsNull
        {
            get { return mDatabase == null; }
        }

        public Database Database
        {
            get { return mDatabase; }
        }

        public int Number
        {
            get { return mNumber; }
        }
    }

    public class DBObject
    {
        public ObjectId ObjectId { get; internal set; }
    }

    public class Entity : DBObject
    {
    }

    /// <summary>
    /// The entity that stands for a lookup action in the block editor.
    /// </summary>
    public class BlockLookupActionEntity : Entity
    {
        public ObjectId Element { get; set; }
    }

    public class Database
    {
        private readonly List<DBObject> mObjects = new List<DBObject>();

        public Database()
        {
            TransactionManager = new TransactionManager(this);
        }

        public TransactionManager TransactionManager { get; private set; }

        /// <summary>
        /// Adds the object and returns its id; objects are numbered from 1.
        /// </summary>
        public ObjectId Add(DBObject obj)
        {
            mObjects.Add(obj);
            obj.ObjectId = new ObjectId(this, mObjects.Count);
            return obj.ObjectId;
        }

        /// <summary>
        /// The id of the object with this number, or a null id if there is none.
        /// </summary>
        public ObjectId GetObjectId(int number)
        {
            if (number < 1 || number > mObjects.Count)
                return new ObjectId();
            return new ObjectId(this, number);
        }

        internal DBObject GetObject(ObjectId id)
        {
            if (id.Database != this)
                throw new ArgumentException("The object is not in this database.");
            return mObjects[id.Number - 1];
        }
    }

    public class TransactionManager
    {
        private readonly Database mDatabase;

        internal TransactionManager(Database database)
        {
            mDatabase = database;
        }

        public Transaction StartTransaction()
        {
            return new Transaction(mDatabase);
        }
    }

    public class Transaction : IDisposable
    {
        private readonly Database mDatabase;

        internal Transaction(Database database)
        {
            mDatabase = database;
        }

        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            return mDatabase.GetObject(id);
        }

        public void Commit()
        {
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A property of a block that a lookup table may hold as a column.
    /// </summary>
    public class LookupColumnDescriptor
    {
        public string PropertyName { get; set; }
        /// <summary>The value type as a group code: 40 Double, 70 Short, 90 Long, 1 String.</summary>
        public int PropertyType { get; set; }
        public int PropertyUnits { get; set; }
        public bool IsOutputColumn { get; set; }
        public string UnmatchedValue { get; set; }
        /// <summary>The parameter the property belongs to.</summary>
        public uint ConnectableId { get; set; }
        public string ConnectionName { get; set; }
        /// <summary>For a lookup column: whether the lookup allows reverse lookup.</summary>
        public bool IsInvertible { get; set; }

        internal LookupColumnDescriptor Copy()
        {
            return (LookupColumnDescriptor)MemberwiseClone();
        }
    }

    public class LookupColumnDescriptorCollection : IEnumerable
    {
        private readonly List<LookupColumnDescriptor> mItems = new List<LookupColumnDescriptor>();

        public int Count
        {
            get { return mItems.Count; }
        }

        public LookupColumnDescriptor this[int index]
        {
            get { return mItems[index]; }
        }

        public void Add(LookupColumnDescriptor descriptor)
        {
            mItems.Add(descriptor);
        }

        public IEnumerator GetEnumerator()
        {
            return mItems.GetEnumerator();
        }

        internal LookupColumnDescriptorCollection Copy()
        {
            LookupColumnDescriptorCollection copy = new LookupColumnDescriptorCollection();
            foreach (LookupColumnDescriptor descriptor in mItems)
                copy.Add(descriptor.Copy());
            return copy;
        }
    }

    /// <summary>
    /// A lookup action of a block: its table of rows over the columns, and the engine's checks
    /// on a table. Rows are handed over as one flat row-major array of cell strings.
    /// </summary>
    public class BlockLookupAction : DBObject
    {
        private string[] mRows = new string[0];
        private LookupColumnDescriptorCollection mColumns = new LookupColumnDescriptorCollection();
        private readonly LookupColumnDescriptorCollection mBlockProperties = new LookupColumnDescriptorCollection();

        /// <summary>
        /// The block's properties that the table could take as columns.
        /// </summary>
        public LookupColumnDescriptorCollection BlockProperties
        {
            get { return mBlockProperties.Copy(); }
        }

        public void AddBlockProperty(LookupColumnDescriptor descriptor)
        {
            mBlockProperties.Add(descriptor);
        }

        public int NumberOfRows
        {
            get { return mColumns.Count == 0 ? 0 : mRows.Length / mColumns.Count; }
        }

        public int NumberOfInputColumns
        {
            get { return mColumns.Count - NumberOfOutputColumns; }
        }

        public int NumberOfOutputColumns
        {
            get
            {
                int count = 0;
                foreach (LookupColumnDescriptor descriptor in mColumns)
                    if (descriptor.IsOutputColumn)
                        count++;
                return count;
            }
        }

        /// <summary>
        /// Hands out copies, so changes to them reach the action only through SetLookupTable.
        /// </summary>
        public void GetLookupTable(out Array rows, out LookupColumnDescriptorCollection columns)
        {
            rows = (string[])mRows.Clone();
            columns = mColumns.Copy();
        }

        public void SetLookupTable(Array rows, LookupColumnDescriptorCollection columns)
        {
            string[] cells = new string[rows.Length];
            for (int i = 0; i < rows.Length; i++)
                cells[i] = (string)rows.GetValue(i);
            mRows = cells;
            mColumns = columns.Copy();
        }

        /// <summary>
        /// Finds an empty cell in any of the columns; errors holds its row and column.
        /// </summary>
        public static bool NullsInInputColumns(Array rows, LookupColumnDescriptorCollection columns,
            out Array errors)
        {
            errors = null;
            for (int row = 0; row < RowCount(rows, columns); row++)
                for (int col = 0; col < columns.Count; col++)
                    if (Cell(rows, columns, row, col).Trim().Length < 1)
                    {
                        errors = new int[] { row, col };
                        return true;
                    }
            return false;
        }

        /// <summary>
        /// Finds two rows with the same values in all input columns; errors holds both rows.
        /// </summary>
        public static bool DuplicateRowsOverInputColumns(Array rows, LookupColumnDescriptorCollection columns,
            out Array errors)
        {
            return FindDuplicate(rows, columns, delegate(int row)
            {
                string key = "";
                for (int col = 0; col < columns.Count; col++)
                    if (!columns[col].IsOutputColumn)
                        key += Canonical(rows, columns, row, col) + "\n";
                return key;
            }, out errors);
        }

        /// <summary>
        /// Finds a value that repeats in the column at the index; errors holds both rows.
        /// </summary>
        public static bool DuplicateCellsInLookupColumn(Array rows, LookupColumnDescriptorCollection columns,
            int column, ref Array errors)
        {
            return FindDuplicate(rows, columns, row => Cell(rows, columns, row, column).Trim(), out errors);
        }

        private static bool FindDuplicate(Array rows, LookupColumnDescriptorCollection columns,
            Func<int, string> keyOfRow, out Array errors)
        {
            errors = null;
            Dictionary<string, int> keys = new Dictionary<string, int>();
            for (int row = 0; row < RowCount(rows, columns); row++)
            {
                string key = keyOfRow(row);
                int first;
                if (keys.TryGetValue(key, out first))
                {
                    errors = new int[] { first, row };
                    return true;
                }
                keys.Add(key, row);
            }
            return false;
        }

        /// <summary>
        /// Finds an input cell that holds a range rather than one value; errors holds its row and
        /// column.
        /// </summary>
        public static bool NonSingletonRangeInInputColumns(Array rows, LookupColumnDescriptorCollection columns,
            ref Array errors)
        {
            for (int row = 0; row < RowCount(rows, columns); row++)
                for (int col = 0; col < columns.Count; col++)
                {
                    string canonical = Canonical(rows, columns, row, col);
                    double value;
                    if (!columns[col].IsOutputColumn && canonical.Length > 0 &&
                        !double.TryParse(canonical, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                    {
                        errors = new int[] { row, col };
                        return true;
                    }
                }
            return false;
        }

        private static int RowCount(Array rows, LookupColumnDescriptorCollection columns)
        {
            return columns.Count == 0 ? 0 : rows.Length / columns.Count;
        }

        private static string Cell(Array rows, LookupColumnDescriptorCollection columns, int row, int col)
        {
            return (string)rows.GetValue(row * columns.Count + col) ?? "";
        }

        /// <summary>
        /// A Double cell in its canonical form, so that equal values compare equal; other cells
        /// as they are.
        /// </summary>
        private static string Canonical(Array rows, LookupColumnDescriptorCollection columns, int row, int col)
        {
            string cell = Cell(rows, columns, row, col).Trim();
            if (columns[col].PropertyType != 40)
                return cell;
            string canonical;
            RangeParser.SystemRangeToCanonical(columns[col].PropertyUnits, cell, out canonical);
            return canonical;
        }
    }

    /// <summary>
    /// Reads a value of a Double property: a number, a bound (&lt;, &lt;=, &gt;, &gt;= and a
    /// number) or an interval such as [10,20) with either end open or closed.
    /// </summary>
    public static class RangeParser
    {
        /// <summary>
        /// Gives the canonical text of the value or range, or an empty text when it is neither.
        /// Values are plain numbers here: units are not applied.
        /// </summary>
        public static void SystemRangeToCanonical(int units, string text, out string canonical)
        {
            string s = (text ?? "").Replace(" ", "");
            canonical = "";
            double low, high;
            if (Number(s, out low))
            {
                canonical = Format(low);
                return;
            }
            foreach (string bound in new string[] { "<=", ">=", "<", ">" })
            {
                if (s.StartsWith(bound))
                {
                    if (Number(s.Substring(bound.Length), out low))
                        canonical = bound + Format(low);
                    return;
                }
            }
            if (s.Length > 2 && "[(".IndexOf(s[0]) >= 0 && "])".IndexOf(s[s.Length - 1]) >= 0)
            {
                string[] ends = s.Substring(1, s.Length - 2).Split(',');
                if (ends.Length == 2 && Number(ends[0], out low) && Number(ends[1], out high) && low <= high)
                    canonical = s[0] + Format(low) + "," + Format(high) + s[s.Length - 1];
            }
        }

        private static bool Number(string s, out double value)
        {
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        private static string Format(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }
    }

    public enum CellType
    {
        Unknown,
        Boolean,
        Double,
        Integer,
        String
    }

    /// <summary>
    /// One cell of a data link's table.
    /// </summary>
    public class DataCell
    {
        private object mValue;

        public void SetInteger(int value)
        {
            mValue = value;
        }

        public void SetString(string value)
        {
            mValue = value;
        }

        public void SetDouble(double value)
        {
            mValue = value;
        }
    }
}

using System;
using System.Data;
using System.Collections;
using Autodesk.AutoCAD.Runtime;
namespace Autodesk.AutoCAD.AuthoringEnvironment
{
    /// <summary>
    /// Summary description for RowComparer.
    /// </summary>
    internal class RowComparer : IComparer
    {
        private LookupTable mLookupTable;
        private string msSortColumn;

        public RowComparer(LookupTable dt, string sSortColumn)
        {
            mLookupTable = dt;
            msSortColumn = sSortColumn;
        }

        public int
        Compare(object x, object y)
        {
            try
            {
                DataRow dr1 = (DataRow)x;
                DataRow dr2 = (DataRow)y;

                // The column is read by name, so a name that is not in the table makes DataRow
                // throw ArgumentException.
                Object val1 = dr1[msSortColumn];
                Object val2 = dr2[msSortColumn];

                // Null and DBNull sort before every value, and two nulls compare as equal.
                if (Util.IsNull(val1) && Util.IsNull(val2))
                    return 0;
                if (Util.IsNull(val1))
                    return -1;
                if (Util.IsNull(val2))
                    return 1;
                
                LookupColumn lc = mLookupTable.LookupColumns[msSortColumn];
                if (lc.LookupColumnDescriptor != null)
                {
                    EvalVariantType vt = (EvalVariantType)lc.LookupColumnDescriptor.PropertyType;
                    // The (string, string) operators handle nulls, but return 1.
                    // We wish to return 0.
                    string s1 = val1 as string;
                    string s2 = val2 as string;
                    // A non-string value on a described column compares as equal to anything.
                    if (s1 == null || s2 == null)
                        return 0;
                    if (vt == EvalVariantType.Double)
                    {
                        // Empty strings fall back to ordinal string order, so "" sorts before any
                        // number.
                        if (s1.Length < 1 || s2.Length < 1)
                            return  s1.CompareTo(s2);
                        try
                        {
                            // Parsing uses the current culture, so "1,5" and "1.5" read
                            // differently by locale.
                            double d1 = System.Convert.ToDouble(s1);
                            double d2 = System.Convert.ToDouble(s2);
                            // Numeric order, so "9" sorts before "10", while string order would
                            // put "10" first.
                            return   (d1 < d2) ? -1 : ((d1 > d2) ? 1 : 0);
                        }
                        catch (System.FormatException)
                        {
                            // A text that won't parse sorts after every number, and in string
                            // order among the other such texts.
                            double d;
                            bool bNumber1 = Double.TryParse(s1, out d);
                            bool bNumber2 = Double.TryParse(s2, out d);
                            return (bNumber1 == bNumber2) ? s1.CompareTo(s2) : (bNumber1 ? -1 : 1);
                        }
                    }
                    else
                    {
                        return  s1.CompareTo(s2);
                    }
                }

                //first check if name is a column of the table
                DataColumn dc = mLookupTable.Columns[msSortColumn];
                // Columns without a descriptor are sorted by their DataColumn type; any type other
                // than int or string compares as equal.
                if (dc.DataType == typeof(int))
                {
                    // int.CompareTo may not deal correctly with the various null and DBNull cases
                    // encountered here.
                    int i1 = (int)val1;
                    int i2 = (int)val2;
                    return (i1 < i2) ? -1 : ((i1> i2) ? 1 : 0);
                }
                else if (dc.DataType == typeof(string))
                {
                    string s1 = val1 as string;
                    string s2 = val2 as string;
                    return s1.CompareTo(s2);
                }
                    return 0;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}

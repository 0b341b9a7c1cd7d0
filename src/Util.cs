using System;
using System.Windows.Forms;
using System.Data;
using System.Diagnostics;
using System.Resources;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Microsoft.Win32;


namespace Autodesk.AutoCAD.AuthoringEnvironment
{
    /// <summary>
    /// These variants coincide with (or should do so) with the constants
    /// ADS SDK's ResType enumeration type passed as part of resbufs to AcED APIs.
    /// </summary>
    internal enum EvalVariantType
    {
        // Sentinel value (different from ADS SDK).
        None = -9999,

        /// <summary>
        /// These are group codes for the value types, so the numbers must match the codes used by
        /// the host API.
        /// </summary>
        Double = 40,
        Point2d = 10,
        Short = 70,
        String = 1,
        OldId = 91,
        Point3d = 11,
        Long = 90,
    }

    /// <summary>
    /// Various utility methods and constant values used throughout.
    /// </summary>
    internal sealed class Util
    {
        /// <summary>
        /// The default tolerance value used for fuzzy floating point comparisons.
        /// </summary>
        static private  double FUZZTOL = 1e-6;

        public static DataCell ObjectToDataCell(object obj)
        {
            // A null obj throws NullReferenceException here; DBNull and other types throw
            // ArgumentException.
            Type type = obj.GetType();
            DataCell cell = new DataCell();
           
            if (type == typeof(bool))
            {
                // Booleans are stored as the integers 1 and 0, so reading the cell back gives an
                // int, not a bool.
                cell.SetInteger(((bool)obj) ? 1 : 0);
            }
            else if (type == typeof(string))
            {
                cell.SetString((string)obj);
            }
            else if (type == typeof(double))
            {
                cell.SetDouble((double)obj);
            }
            else if (type == typeof(int))
            {
                cell.SetInteger((int)obj);
            }
            else
                throw new ArgumentException("Unsupported cell datatype " + type.ToString());
            return cell;

        }

        /// <summary>
        /// Checks the type of a cell of a Data Link's Lookup Table so
        /// that a suitable object can be constructed...
        /// </summary>
        /// <param name="ct"></param>
        /// <returns></returns>
        public static Type CellTypeToType(CellType ct)
        {
            // Cell types other than these four, such as Point or Unknown, throw ArgumentException.
            switch (ct)
            {
                case CellType.Boolean:
                    return typeof(bool);

                case CellType.Double:
                    return typeof(double);

                case CellType.Integer:
                    return typeof(int);

                case CellType.String:
                    return typeof(string);

                default:
                    throw new ArgumentException("Unsupported cell datatype " + ct.ToString());
            }
            
        }

        public static CellType TypeToCellType(Type type)
        {
            // An exact Type match only: subclasses and nullable types are rejected.
            if (type == typeof(bool))
                return CellType.Boolean;
            else if (type == typeof(string))
                return CellType.String;
            else if (type == typeof(double))
                return CellType.Double;
            else if (type == typeof(int))
                return CellType.Integer;
            else
                throw new ArgumentException("Unsupported cell datatype " + type.ToString());
        }

        /// <summary>
        /// Returns the key of the current Autodesk Profile from the registy.
        /// </summary>
        /// <returns></returns>
        public static string GetProfileKey()
        {
            string productKey = SystemObjects.DynamicLinker.ProductKey; 
            // CPROFILE holds the name of the active profile.
            string profile = (string)Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("CPROFILE");

            // Example: product key "...\\R19.0\\ACAD-B001:409" with profile "Default" gives
            // "...\\ACAD-B001:409\\Profiles\\Default".
            productKey += "\\" + "Profiles";
            productKey += "\\" + profile;
            
            return productKey;
        }
        /// <summary>
        /// Produces a string representation of the contents of the given DataRow using the individual cell item ToString()
        /// methods.
        /// </summary>
        /// <param name="dr"></param>
        public static void Print(DataRow dr)
        {
            bool firstItem = true;
            string str = "";

            foreach (object o in dr.ItemArray)			
            {
                if (!firstItem)
                    str = str + ",";
               
                if (o == null)
                    str = str + "null";
                else if (DBNull.Value == o)
                    str = str + "DBNull";
                else										
                    str = str + o.ToString();
			    
                firstItem = false;
            }
            Debug.Write(str);
        }

        /// <summary>
        /// Prints each descriptor of the given collection.
        /// </summary>
        /// <param name="col"></param>
        public static void Print(LookupColumnDescriptorCollection col)
        {
            foreach (LookupColumnDescriptor lc in col)
            {
                Util.Print(lc);
            }

        }
        public static void Print(LookupColumnDescriptor lc)
        {

                Debug.Write("\n{");
                Debug.Write("Name = " + lc.PropertyName);
                Debug.Write(" Type = " + lc.PropertyType.ToString() );
                Debug.Write("}");
        }

          /// <summary>
        /// Since floating point operations are notoriously innaccurate we should avoid
        /// doing exact matches if we are looking for a numeric value. Dealing porperly
        /// with significant digits is to complicated, we will just have to settle for some
        /// arbitrary value FUZZTOL. Note that this value can be modified as necessary...
        /// </summary>
        /// <param name="fVal1">First value</param>
        /// <param name="fVal2">Second value</param>
        /// <returns>True if the estimated error is less than the specified tolerance.</returns>
        public  static  bool FuzzEqual(double fVal1, double fVal2)
        {
            // Absolute tolerance: 1.0 and 1.0000005 are equal, but at 1e9 only values within 1e-6
            // are, which the double cannot resolve.
            return Math.Abs(fVal1 - fVal2) <= FUZZTOL;
        }

        /// <summary>
        /// Returns true if the given argument is a null reference or contains DBNull reference.
        /// </summary>
        public static bool IsNull(object obj)
        {
            // DBNull.Value is a singleton, so the reference test is enough.
            return (obj == null) || (obj == DBNull.Value);
        }
    
    }//endclass
}

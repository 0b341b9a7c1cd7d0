/*
 * String names for stored dialog settings: the rectangle and the column widths.
 */
namespace Autodesk.AutoCAD.AuthoringEnvironment
{
	internal class RegistryKeys
	{
		public static string Dialogs = "Dialogs";
		public static string DialogRectangle = "DialogRectangle";
		public static string ColumnWidths = "ColumnWidths";
	}
}

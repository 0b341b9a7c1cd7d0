/*
 * Registers a callback that other code can use to open the lookup dialog modally, and reports
 * whether the user confirmed it.
 */
using System.Resources;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.AuthoringEnvironment
{
	public class LookupDialogApplication : IExtensionApplication
	{
		#region IExtensionApplication Members

		public void Terminate()
		{
		}

		public void Initialize()
		{
			ResourceManager resMgr = new ResourceManager(typeof(LookupDialog));
			System.Globalization.CultureInfo cul = new System.Globalization.CultureInfo(Autodesk.AutoCAD.Runtime.SystemObjects.DynamicLinker.ProductLcid, true);
			// Reads one dialog resource string under the culture built from the product's language
			// id.
			resMgr.GetString("OkBtn.AccessibleDescription", cul);
			// After this runs, AcAeNetServices can open the dialog through the static method
			// below.
			AcAeNetServices.SetInvokeLookupDialogProc(new InvokeLookupDialog(InvokeLookupDialog));
		}

		#endregion
		public static bool InvokeLookupDialog(ObjectId lookupActionId)
		{
			LookupDialog lkupDlg = new LookupDialog(lookupActionId);

			DialogResult result = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(lkupDlg);
			// The dialog is disposed after it closes, and only an OK result returns true.
			lkupDlg.Dispose();
			return (result == DialogResult.OK);
		}
	}
}

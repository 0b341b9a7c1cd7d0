/*
 * Opens the lookup table dialog for a block lookup action, and only while the block editor is
 * active. An action already selected before the command runs is used first. Otherwise the user is
 * prompted again and again until they pick a lookup action or cancel. The action's Element id is
 * what gets passed to LookupDialogApplication.InvokeLookupDialog.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.AuthoringEnvironment
{
	public class Commands
	{
		[CommandMethod("AcAeNetCommands", "BlookupTable", "BlookupTable", CommandFlags.UsePickSet, "BLOOKUPTABLE")]
		public void BlookupTable()
		{
			string strErrMsg;

			Editor ed = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
			// BLOCKEDITOR is 0 outside the block editor, where no lookup actions can be picked.
			short blockEditor = (short)Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("BLOCKEDITOR");

			if (blockEditor == 0)
			{
				// Cannot run this command in non-bedit mode.
				strErrMsg = LocalResources.GetString("CmdNotAllowed");
				ed.WriteMessage(strErrMsg);
				return;
			}

			strErrMsg = LocalResources.GetString("PromptSelectLookup");
			PromptEntityOptions peo = new PromptEntityOptions(strErrMsg);
			peo.AllowNone = true;
			ObjectId lookupActionId = new ObjectId();
			Database db = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database;
			
			PromptSelectionResult pSSetres = ed.SelectImplied(); // Get the current selection set
			if (pSSetres.Status == PromptStatus.OK)
			{
				// A pick set counts only if it holds exactly one object; with two or more objects
				// it is ignored and the prompt below runs.
				if (pSSetres.Value.Count == 1) // Only 1 entity in selection set
				{
					using (Transaction tr = db.TransactionManager.StartTransaction())
					{
						BlockLookupActionEntity bkLupact = tr.GetObject(pSSetres.Value[0].ObjectId, OpenMode.ForRead) as BlockLookupActionEntity;
						if (bkLupact != null)
							lookupActionId = bkLupact.Element;

						tr.Commit();
					}
				}
			}

			// Stays null until a lookup action is found, so a preselected action skips this loop.
			while (lookupActionId.IsNull)
			{
				
				// User didn't pick anything. Keep prompting :-).
				PromptEntityResult entRes = ed.GetEntity(peo);
				// Cancel, or Enter (allowed by AllowNone), ends the command without opening the
				// dialog.
				if (entRes.Status != PromptStatus.OK)
					return;
				
				using (Transaction tr = db.TransactionManager.StartTransaction())
				{
					BlockLookupActionEntity bkLupact = tr.GetObject(entRes.ObjectId, OpenMode.ForRead) as BlockLookupActionEntity;
					if (bkLupact != null)
					{
						lookupActionId = bkLupact.Element;
						break;
					}
					else
					{
						// Not a lookup action.
						strErrMsg = LocalResources.GetString("ErrNotLookupAction");
						// The loop goes round again after this message, so the user can pick
						// another object.
						ed.WriteMessage(strErrMsg);
					}
					tr.Commit();
				}
			}
			if (lookupActionId.IsNull)
				return;
			LookupDialogApplication.InvokeLookupDialog(lookupActionId);
		}
	}
}

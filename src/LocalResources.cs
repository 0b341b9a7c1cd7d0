/*
 * Creates a resource manager on the first call and returns strings localized for the current UI
 * culture.
 */
using System.Resources;

namespace Autodesk.AutoCAD.AuthoringEnvironment
{
	internal class LocalResources
	{
		static ResourceManager rm_;

		public static string GetString(string name)
		{
		 

			if(rm_ == null)
				rm_ = new ResourceManager(typeof(LocalResources));
					
			return rm_.GetString(name);
		}
	}
}

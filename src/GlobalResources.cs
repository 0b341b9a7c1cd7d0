/*
 * Creates one resource manager on the first call and reads every object under the invariant
 * culture, whatever the user's locale.
 */
using System.Globalization;
using System.Resources;

namespace Autodesk.AutoCAD.AuthoringEnvironment
{
	internal class GlobalResources
	{
		static ResourceManager rm_;

		public static object GetObject(string name)
		{
			if(rm_ == null)
				rm_ = new ResourceManager(typeof(GlobalResources));
		
			return rm_.GetObject(name, CultureInfo.InvariantCulture);
		}
	}
}

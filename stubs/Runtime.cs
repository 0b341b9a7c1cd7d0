// Stand-in for the CAD host's runtime API: command registration, the plug-in interface and the
// product settings that the plug-in reads.
using System;

namespace Autodesk.AutoCAD.Runtime
{
    [Flags]
    public enum CommandFlags
    {
        UsePickSet = 1
    }

    /// <summary>
    /// Marks a method as a command; the host runs it when its global name is typed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string groupName, string globalName, string localizedNameId,
            CommandFlags flags, string helpTopic)
        {
            GlobalName = globalName;
        }

        public string GlobalName { get; private set; }
    }

    /// <summary>
    /// The host calls Initialize when it loads a plug-in and Terminate when it unloads it.
    /// </summary>
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    public static class SystemObjects
    {
        private static readonly DynamicLinker sDynamicLinker = new DynamicLinker();

        public static DynamicLinker DynamicLinker
        {
            get { return sDynamicLinker; }
        }
    }

    public class DynamicLinker
    {
        /// <summary>
        /// The language of the product: English (United States).
        /// </summary>
        public int ProductLcid
        {
            get { return 1033; }
        }

        /// <summary>
        /// The product's key below the current user's registry root.
        /// </summary>
        public string ProductKey
        {
            get { return "Software\\CadHostStandIn\\R1.0"; }
        }
    }
}

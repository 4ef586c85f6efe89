/*
 * Gives typed access to the assembly's embedded resource strings. The ResourceManager is created
 * on first use from the resource name and this assembly, then reused. Culture is passed to every
 * lookup.
 */
using System.Resources;
using System.Reflection;
using System.Globalization;

namespace LANNEVEL.BrariZo.MailGateway.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    internal class Resources
    {

        private static System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// Culture override for lookups; while it is null, ResourceManager uses the current UI
        /// culture.
        /// </summary>
        private static System.Globalization.CultureInfo resourceCulture;

        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // Builds the manager only while the cached field is still null, so later calls
                // share one instance.
                if (object.ReferenceEquals(resourceMan, null))
                {
                    System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("LANNEVEL.BrariZo.MailGateway.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string ServerAdminMailingListRoot
        {
            get
            {
                // GetString returns null when the resources have no entry with this name.
                return ResourceManager.GetString("ServerAdminMailingListRoot", resourceCulture);
            }
        }

        internal static string ServerAdminNotificationRoot
        {
            get
            {
                // Looked up the same way as ServerAdminMailingListRoot, so it also returns null
                // when the entry is missing.
                return ResourceManager.GetString("ServerAdminNotificationRoot", resourceCulture);
            }
        }
    }
}

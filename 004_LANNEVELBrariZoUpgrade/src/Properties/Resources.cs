namespace LANNEVEL.BrariZo.Upgrade.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    /// <remarks>
    ///   The images are not in the commit: the embedded Resources.resx is empty (see the README),
    ///   so Logo reads as null.
    /// </remarks>
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("LANNEVEL.BrariZo.Upgrade.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   The logo at the top of the wizard.
        /// </summary>
        internal static global::System.Drawing.Bitmap Logo {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("Logo", resourceCulture)));
            }
        }
    }
}

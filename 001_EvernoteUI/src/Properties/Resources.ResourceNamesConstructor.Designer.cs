namespace Evernote.UI.Properties {
    /// <summary>
    ///    A strongly-typed resource class, for looking up localized strings, etc.
    ///    Provides designer support.
    /// </summary>
    public partial class Resources {
        
        /// <summary>
        ///    Gets the resource name keys in this class.
        /// </summary>
        public partial class ResourceNames {
            
            public ResourceNames() {
            }
        }
    }
}

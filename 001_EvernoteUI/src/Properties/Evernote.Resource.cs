/*
 * Adds one-argument formatting helpers to the partial Resources class: each method fills the {0}
 * placeholder of its matching resource string, formatted under the class's resource culture, so
 * callers get a finished message without calling string.Format themselves.
 */
namespace Evernote.UI.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class Resources {
        
        /// <summary>
        /// Only one argument is passed, so a resource text that uses an index above {0} makes
        /// string.Format throw FormatException, and a null text throws ArgumentNullException.
        /// </summary>
        public static string RegexValidationRule_TextShouldBeShorterFormat(object arg0) {
            // When _resourceCulture is null, string.Format formats numbers and dates with the
            // current thread's culture.
            return string.Format(_resourceCulture, RegexValidationRule_TextShouldBeShorter, arg0);
        }
        
        public static string RegexValidationRule_ValueShouldBeBiggerFormat(object arg0) {
            return string.Format(_resourceCulture, RegexValidationRule_ValueShouldBeBigger, arg0);
        }
        
        public static string RegexValidationRule_ValueShouldBeLessFormat(object arg0) {
            return string.Format(_resourceCulture, RegexValidationRule_ValueShouldBeLess, arg0);
        }
        
        public static string SoftwareUpdateForm_UpdatesFoundFormatFormat(object arg0) {
            return string.Format(_resourceCulture, SoftwareUpdateForm_UpdatesFoundFormat, arg0);
        }
        
        public static string SyncInformation_NotesUploadedFormat(object arg0) {
            return string.Format(_resourceCulture, SyncInformation_NotesUploaded, arg0);
        }
        
        public static string SyncStatus_LoadChangesListFormat(object arg0) {
            return string.Format(_resourceCulture, SyncStatus_LoadChangesList, arg0);
        }
        
        public static string SyncStatus_SyncClientItemsFormat(object arg0) {
            return string.Format(_resourceCulture, SyncStatus_SyncClientItems, arg0);
        }
        
        public static string SyncStatus_SyncServerItemsFormat(object arg0) {
            return string.Format(_resourceCulture, SyncStatus_SyncServerItems, arg0);
        }
        
        /// <summary>
        /// A null arg0 leaves the placeholder empty.
        /// </summary>
        public static string TrashNoteCountFormat(object arg0) {
            return string.Format(_resourceCulture, TrashNoteCount, arg0);
        }
    }
}

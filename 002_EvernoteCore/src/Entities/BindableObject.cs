/*
 * Base for entities that raise property-change notifications, share one static Dispatcher and
 * track an edit session through IsEditing, which BeginEdit and EndEdit toggle and subclasses such
 * as Attribute check to suppress change tracking.
 */
namespace Evernote.Core.Entities {
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Windows.Threading;

    using Evernote.Common;

    [Serializable]
    public abstract class BindableObject : INotifyPropertyChanged {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;        
        /// <summary>
        /// Static, so every bindable object and every list that reads it shares one dispatcher.
        /// </summary>
        public static Dispatcher Dispatcher { get; set; }        
        public bool IsEditing { get; protected set; }
        protected CacheManager CacheManager { get; set; }        
        protected BindableObject() {
            CacheManager = CacheManager.Instance;
        }                
        /// <summary>
        /// Names that are null or empty are dropped without raising anything.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName) {
            var args = GetEventArgs(propertyName);
            if (args == null) {
                return;
            }

            if (PropertyChanged != null) {
                PropertyChanged(this, args);
            }
        }

        protected virtual void AfterPropertyChanged(string propertyName) {}

        static PropertyChangedEventArgs GetEventArgs(string propertyName) {
            if (string.IsNullOrEmpty(propertyName)) {
                return null;
            }
            return new PropertyChangedEventArgs(propertyName);
        }

        public void BeginEdit() {
            IsEditing = true;
        }

        public void EndEdit() {
            IsEditing = false;
        }
    }
}

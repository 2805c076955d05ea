/*
 * Models a tree of named, checkable sections whose tri-state IsChecked stays consistent in both
 * directions. Setting a node pushes a definite value down to all its descendants, then has the
 * parent recompute true, false, or null for mixed children, repeating up to the root. Initialize
 * must run on the root after Children is filled, because it sets the parent links that upward
 * updates need.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Evernote.UI.Helper;

namespace Evernote.UI.Entities
{
    public class Sections : INotifyPropertyChanged
    {
        private Sections _parent;
        public Sections(string id, string name)
        {
            this.Name = name;
            this.ID = id;
            this.Children = new List<Sections>();
        }

        public void Initialize()
        {
            foreach (Sections section in this.Children)
            {
                section._parent = this;
                section.Initialize();
            }
        }

        public List<Sections> Children { get; private set; }
        public bool IsInitiallySelected { get; private set; }

        public string Name { get; private set; }
        public string ID { get; private set; }

        bool? _isChecked = false;
        public bool? IsChecked
        {
            get { return _isChecked; }
            set { SetIsChecked(value, true, true); }
        }

        void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {
            // Returning on an unchanged value stops the recursion and avoids duplicate
            // PropertyChanged events.
            if (value == _isChecked)
                return;

            _isChecked = value;

            if (updateChildren && _isChecked.HasValue)
                this.Children.ForEach(c => c.SetIsChecked(_isChecked, true, false));

            if (updateParent && _parent != null)
                _parent.VerifyCheckState();

            this.OnPropertyChanged("IsChecked");
        }

        void VerifyCheckState()
        {
            // Takes the children's common value, or null once two differ or when there are no
            // children. Example: true, true, false gives null. The node then updates itself upward
            // only.
            bool? state = null;
            for (int i = 0; i < this.Children.Count; ++i)
            {
                bool? current = this.Children[i].IsChecked;
                if (i == 0)
                {
                    state = current;
                }
                else if (state != current)
                {
                    state = null;
                    break;
                }
            }
            this.SetIsChecked(state, false, true);
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string prop)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        #endregion

    }
}

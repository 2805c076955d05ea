using System;
using System.Windows.Controls;
using Evernote.UI.UIControllers;

namespace Evernote.UI.Controls
{
    public partial class NoteTagsView
    {
        public NoteTagsViewController Controller
        {
            get;
            private set;
        }

        public NoteTagsView()
        {
            InitializeComponent();

            Controller = new NoteTagsViewController(this);
        }

        /// <summary>
        /// Forwards a tag action from a child item to this view's subscribers; a no-op when nobody
        /// has subscribed.
        /// </summary>
        private void item_TagAction(Core.Entities.Tag arg1, TagAction arg2, string arg4)
        {
            if (TagAction != null)
                TagAction(arg1, arg2, arg4);
        }
		
		public event Action<Core.Entities.Tag, TagAction, string> TagAction;
    }
}

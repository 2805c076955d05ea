using System;
using System.Windows;
using System.Windows.Input;
using Evernote.UI.UIControllers;

namespace Evernote.UI.Controls
{
    public partial class NoteTagsItem
    {
        private int _selectedIndex;

        public NoteTagsItemController Controller
        {
            get;
            private set;
        }
	    
		public event Action<Core.Entities.Tag, TagAction, string> TagAction;

		public NoteTagsItem()
        {
            InitializeComponent();

            Unloaded += NoteTagsItem_Unloaded;
            Loaded += NoteTagsItem_Loaded;

            Controller = new NoteTagsItemController(this);
            if (Controller != null)
            {
                Controller.TagAction += Controller_TagAction;
            }
        }

        /// <summary>
        /// Attaches again what an unload detached, without doubling the first load's handlers.
        /// </summary>
        private void NoteTagsItem_Loaded(object sender, RoutedEventArgs e)
        {
            Unloaded -= NoteTagsItem_Unloaded;
            Unloaded += NoteTagsItem_Unloaded;
            if (Controller != null)
            {
                Controller.TagAction -= Controller_TagAction;
                Controller.TagAction += Controller_TagAction;
            }
        }

        private void NoteTagsItem_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Detaches both handlers once unloaded so the controller no longer keeps this
                // control reachable through its event.
                Unloaded -= NoteTagsItem_Unloaded;
                if (Controller != null)
                {
                    Controller.TagAction -= Controller_TagAction;
                }
            }
            catch (Exception exc)
            {
                Common.Logging.Logger.Instance.Error(exc);
            }
        }

        /// <summary>
        /// Relays controller tag actions to subscribers of this control; nothing is raised when no
        /// one has subscribed.
        /// </summary>
        private void Controller_TagAction(Core.Entities.Tag arg1, TagAction arg2, string arg4)
        {
            if (TagAction != null)
                TagAction(arg1, arg2, arg4);
        }

        private void ListView_OnMouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                // get selected item
                System.Windows.Controls.ListViewItem oItem = (System.Windows.Controls.ListViewItem)
                    listView.ItemContainerGenerator.ContainerFromIndex(listView.SelectedIndex);

                if (oItem != null && oItem.IsSelected)
                {
                    // Remembers which row was highlighted so the mouse-leave handler can restore
                    // it; the highlight is cleared while the pointer is over the list.
                    _selectedIndex = listView.SelectedIndex;
                    oItem.IsSelected = false;
                }
            }
            catch (Exception exc)
            {
                Common.Logging.Logger.Instance.Error(exc);
            }
        }

        private void ListView_OnMouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                // Restores the remembered row only when nothing got selected while hovering, so a
                // row picked with the mouse is not overridden.
                if (listView.SelectedIndex < 0)
                {
                    System.Windows.Controls.ListViewItem oItem = (System.Windows.Controls.ListViewItem)
                    listView.ItemContainerGenerator.ContainerFromIndex(_selectedIndex);

                    if (oItem != null)
                    {
                        oItem.IsSelected = true;
                    }
                }
            }
            catch (Exception exc)
            {
                Common.Logging.Logger.Instance.Error(exc);
            }
        }
    }
}

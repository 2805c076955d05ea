/*
 * Code-behind for a three-button view switcher; each radio button's Tag holds a NotesViewType.
 * Check reads and sets the selection by comparing against those tags. Checking a button raises
 * buttonViewClick with the tag. Outside the designer, a NoteViewTypeSwitcherController is created
 * and given this control.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Evernote.UI.UIControllers;

namespace Evernote.UI.Controls
{
    /// <summary>
    /// Interaction logic for NoteViewTypeSwitcher.xaml
    /// </summary>
    public partial class NoteViewTypeSwitcher
    {
        /// <summary>
        /// The argument is the checked button's Tag, passed as object.
        /// </summary>
        public event Action<object> buttonViewClick;

        public NotesViewType Check
        {
            get
            {
                if (viewGrid.IsChecked == true)
                {
                    return (NotesViewType) viewGrid.Tag;
                }
                if (viewList.IsChecked == true)
                {
                    return (NotesViewType) viewList.Tag;
                }
                // When neither grid nor list is checked, thumbnail is reported even if it is not
                // checked either.
                return (NotesViewType) viewThumbnail.Tag;
            }
            set
            {
                // A value matching none of the three tags leaves the current selection unchanged.
                if (value == (NotesViewType) viewGrid.Tag)
                {
                    viewGrid.IsChecked = true;
                }
                else if (value == (NotesViewType) viewList.Tag)
                {
                    viewList.IsChecked = true;
                }
                else if (value == (NotesViewType) viewThumbnail.Tag)
                {
                    viewThumbnail.IsChecked = true;
                }
            }
        }
        public NoteViewTypeSwitcher()
        {
            InitializeComponent();
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // The controller is not stored in a field here; in design mode no controller is
                // created at all.
                new NoteViewTypeSwitcherController(this);
            }
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (buttonViewClick != null)
            {
                // e.Source is cast to RadioButton, so this handler expects Checked events raised
                // by radio buttons only.
                buttonViewClick(((System.Windows.Controls.RadioButton) e.Source).Tag);
            }
        }
    }
}

/*
 * Hosts the chrome editor UI and creates its ChromeController the first time the control is
 * loaded, passing the editor type chosen at construction (IntegratedEditor by default). The
 * controller reports its own disposal back, and the control then drops its reference. Because the
 * loaded flag stays set, a later Loaded event does not build a new controller. Exceptions from
 * visual-child insertion and from the Open With relay are logged rather than propagated.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Evernote.Common.Logging;
using Evernote.UI.UIControllers;
using Message = System.Windows.Forms.Message;

namespace Evernote.UI.Controls
{
    public partial class ChromeControl : UserControl
    {
        private bool _loaded;
        private ChromeController _controller;
        private StylableChromeControl _stylableChromeControl;
        private NoteContentEditorType _editorType;
        public ChromeController Controller { get { return _controller; } }
        /// <summary>
        /// Changing the editor type after the first Loaded has no effect on the controller already
        /// built.
        /// </summary>
        public NoteContentEditorType ChromeEditorType { get { return _editorType; } set { _editorType = value; } }
        public ChromeControl(NoteContentEditorType noteContentEditorType)
        {
            InitializeComponent();
            _editorType = noteContentEditorType;
        }
         
        public StylableChromeControl GetStylableChromeControl()
        {
            // The ancestor lookup is cached; while it finds nothing, the search is repeated on
            // each call.
            if (_stylableChromeControl == null)
            {
                _stylableChromeControl = Evernote.UI.Utils.VisualTreeUtils.GetParent<StylableChromeControl>(this, true);
            }

            return _stylableChromeControl;
        }

        public ChromeControl()
            : this(NoteContentEditorType.IntegratedEditor)
        {
        }

        public void AddVisualChild(Visual child)
        {
            try
            {
                base.AddVisualChild(child);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        #region custom events

        internal event RoutedEventHandler OnOpenWithClick;

        private void OpenWith_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (OnOpenWithClick != null)
                {
                    OnOpenWithClick(sender, e);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }
        #endregion

        #region event handlers

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            // Loaded can fire again when the control is re-attached to a tree, so this flag keeps
            // setup to the first time.
            if (!_loaded)
            {
                if (_controller == null)
                {
                    _controller = new ChromeController(this, _editorType);
                    _controller.OnDisposed += _controller_OnDisposed;
                    _controller.ParentLoaded();
                }

                _loaded = true;
            }
        }

        void _controller_OnDisposed(BaseController<ChromeControl> obj)
        {
            try
            {
                // Only clear the field if the disposed controller is the one still held.
                if (obj == _controller)
                    _controller = null;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        #endregion
    }
}

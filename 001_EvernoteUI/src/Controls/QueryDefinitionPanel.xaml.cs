using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Evernote.Common.Logging;
using Evernote.UI.Entities;
using Evernote.UI.Properties;
using Evernote.UI.UIControllers;

namespace Evernote.UI.Controls
{
    public partial class QueryDefinitionPanel
    {
        public event Action ResetButtonClick;

        public event Action SaveButtonClick;

        public event Action<object> RemoveTokenButtonClick;

        public event Action<bool> AnyOrAllChanged;

        private readonly ImageBrush _brushNormal;
        private readonly ImageBrush _brushHover;
        private readonly ImageBrush _brushPressed;
        object _mouseMsgSender;
        
        public QueryDefinitionPanel()
        {
	        this.InitializeComponent();
			// Every panel binds to the single shared query definition, so all instances show the
			// same state.
			queryDefPanel.DataContext = QueryDefinition.Instance;

			// The three brushes are built once so hover and press changes only swap fills instead
			// of reloading images.
			_brushNormal = new ImageBrush((ImageSource)Application.Current.Resources["removeToken"]);
			_brushHover = new ImageBrush((ImageSource)Application.Current.Resources["removeTokenRollover"]);
			_brushPressed = new ImageBrush((ImageSource)Application.Current.Resources["removeTokenPressed"]);

			if (!DesignerProperties.GetIsInDesignMode(this))
			{
				new QueryDefinitionPanelController(this);
			}
		}

		private void buttonReset_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (ResetButtonClick != null)
					ResetButtonClick();
			}
			catch (Exception exc)
			{
				Logger.Instance.Error(exc);
			}
		}

		private void buttonSave_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (SaveButtonClick != null)
					SaveButtonClick();
			}
			catch (Exception exc)
			{
				Logger.Instance.Error(exc);
			}
		}

		public void Grid_MouseEnter(object sender, MouseEventArgs e)
		{
			SetBrushForRemoveTokenButton(sender, _brushHover);
		}

		public void Grid_MouseLeave(object sender, MouseEventArgs e)
		{
			SetBrushForRemoveTokenButton(sender, _brushNormal);
		}

		public void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			SetBrushForRemoveTokenButton(sender, _brushPressed);
			// Remembers which token was pressed so a release only counts as a click on that same
			// token.
			_mouseMsgSender = sender;
		}

		public void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// Goes back to the hover look rather than normal because the pointer is still over
				// the token on release.
				SetBrushForRemoveTokenButton(sender, _brushHover);

				// A press on one token and release on another is not a click; either way the press
				// record is cleared afterwards.
				if (_mouseMsgSender == sender && RemoveTokenButtonClick != null)
				{
					RemoveTokenButtonClick(sender);
				}

				_mouseMsgSender = null;
			}
			catch (Exception exc)
			{
				Logger.Instance.Error(exc);
			}
		}

		private static void SetBrushForRemoveTokenButton(object sender, Brush brush)
		{
			try
			{
				// The sender must be a templated control whose template holds a rectangle named
				// btnRemoveToken; any other sender fails the cast and is only logged.
				Control parent = (Control)sender;
				if (parent != null)
				{
					Rectangle rect = (Rectangle)(parent.Template.FindName("btnRemoveToken", parent));

					if (rect != null)
					{
						rect.Fill = brush;
					}
				}
			}
			catch (Exception exc)
			{
				Logger.Instance.Error(exc);
			}
		}

	    private void cmbAnyOrAll_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Any maps to true and All to false; any other text raises nothing.
                string selected = cmbAnyOrAll.SelectedItem as string;
                if (selected != null && AnyOrAllChanged != null)
                {
                    if (selected == Evernote.UI.Properties.Resources.QueryAny)
                    {
                        AnyOrAllChanged(true);
                    }
                    else if (selected == Evernote.UI.Properties.Resources.QueryAll)
                    {
                        AnyOrAllChanged(false);
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }
    }
}

/*
 * Connects an ink editing toolbar to the ink control's controller. Button clicks and color choices
 * become ExecuteCommand calls, and once the ink content has loaded, the toolbar is refreshed from
 * the wrapper's current reco mode, pen type, pen width and pen color. Setup runs as a fixed chain:
 * the ink element's Loaded event subscribes once to InkControlLoaded, which fills the color list
 * and then subscribes to HtmlLoaded, which syncs the buttons. Pen type and pen width buttons are
 * kept mutually exclusive by hand through two lists. Every click reaches CommandButton_Click,
 * which takes the command name from the button's CommandParameter.
 */
using System;
using System.Collections.Generic;
using Evernote.Common.Logging;
using Evernote.UI.Controls;
using Evernote.UI.UIControllers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Evernote.Core.NativeObjects;
using System.Windows.Media.Effects;

namespace Evernote.UI.UIControllers
{
    public class StylableInkController : BaseController<StylableInkControl>
    {
        /// <summary>
        /// Pen type and width buttons get their own handlers so they can clear their siblings
        /// before calling CommandButton_Click; undo, redo and the shape toggle go straight to it.
        /// </summary>
        public StylableInkController(StylableInkControl control) : base(control)
        {
            control.btnUndo.Click += CommandButton_Click;
            control.btnRedo.Click += CommandButton_Click;
            control.chkShape.Click += CommandButton_Click;

            control.chkPen.Click += PenTypeButton_Click;
            control.chkBrush.Click += PenTypeButton_Click;
            control.chkCutter.Click += PenTypeButton_Click;
            control.chkSelector.Click += PenTypeButton_Click;

            // PenTypeButton_Click unchecks every button in this list except the clicked one, so a
            // pen type button wired up but left out of the list would stay checked next to the new
            // choice.
            _penTypeButtons = new List<RadioButton> { 
                control.chkPen, 
                control.chkBrush,
                control.chkCutter,
                control.chkSelector
            };

            control.chkPenWidth1.Click += PenWidthButton_Click;
            control.chkPenWidth2.Click += PenWidthButton_Click;
            control.chkPenWidth3.Click += PenWidthButton_Click;
            control.chkPenWidth4.Click += PenWidthButton_Click;
            control.chkPenWidth5.Click += PenWidthButton_Click;
            control.chkPenWidth6.Click += PenWidthButton_Click;

            _penWidthButtons = new List<RadioButton> { 
                control.chkPenWidth1, 
                control.chkPenWidth2, 
                control.chkPenWidth3, 
                control.chkPenWidth4, 
                control.chkPenWidth5,
                control.chkPenWidth6
            };

            control.cmbPenColors.SelectionChanged += ColorCombo_Changed;

            // Later setup waits for the ink element's Loaded event, registered through the base
            // class AddHandler, because ink_Loaded is where ink.Controller is first reached.
            AddHandler(_control.ink, FrameworkElement.LoadedEvent, new RoutedEventHandler(ink_Loaded));
            // Each data context change selects black again in the color list.
            control.DataContextChanged += control_DataContextChanged;
        }

        private void ink_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // WPF can raise Loaded more than once. The flag keeps InkControlLoaded from
                // getting a second subscription, which would fill the colors and subscribe to
                // HtmlLoaded twice.
                if (_loaded)
                {
                    return;
                }

                _control.ink.Controller.InkControlLoaded += Controller_InkControlLoaded;

                // The flag is set only after the subscription succeeds, so if reaching Controller
                // throws, the next Loaded can try again.
                _loaded = true;
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        private void control_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Finds black by its value, not its key. Before InitPenColors has run the list is
                // empty, so nothing is selected.
                foreach (KeyValuePair<string, Color> item in _control.cmbPenColors.Items)
                {
                    if (item.Value.Equals(System.Windows.Media.Colors.Black))
                    {
                        _control.cmbPenColors.SelectedIndex = _control.cmbPenColors.Items.IndexOf(item);
                        break;
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        /// <summary>
        /// Colors are filled first so that UpdatePenColor, which runs from HtmlLoaded, has entries
        /// to match against.
        /// </summary>
        private void Controller_InkControlLoaded()
        {
            InitPenColors();

            _control.ink.Controller.InkWrapper.HtmlLoaded += InkWrapper_HtmlLoaded;
        }
        
        #region Private methods

        /// <summary>
        /// Builds 32 entries keyed by Color.ToString(), the #AARRGGBB text. ColorCombo_Changed
        /// sends this same text, and UpdatePenColor compares it with GetPenColor, so the key is
        /// what maps a color read back from the ink to a combo entry.
        /// </summary>
        private void InitPenColors()
        {
            var items = new Dictionary<string, Color>();

            AddColor(ref items, Color.FromRgb(255, 255, 255));
            AddColor(ref items, Color.FromRgb(128, 128, 128));
            AddColor(ref items, Color.FromRgb(64, 64, 64));
            AddColor(ref items, Color.FromRgb(0, 0, 0));

            AddColor(ref items, Color.FromRgb(255, 0, 0));
            AddColor(ref items, Color.FromRgb(192, 0, 0));
            AddColor(ref items, Color.FromRgb(128, 0, 0));
            AddColor(ref items, Color.FromRgb(64, 0, 0));

            AddColor(ref items, Color.FromRgb(0, 255, 00));
            AddColor(ref items, Color.FromRgb(0, 192, 0));
            AddColor(ref items, Color.FromRgb(0, 128, 0));
            AddColor(ref items, Color.FromRgb(0, 64, 0));

            AddColor(ref items, Color.FromRgb(0, 0, 255));
            AddColor(ref items, Color.FromRgb(0, 0, 192));
            AddColor(ref items, Color.FromRgb(0, 0, 128));
            AddColor(ref items, Color.FromRgb(0, 0, 64));

            AddColor(ref items, Color.FromRgb(255, 128, 0));
            AddColor(ref items, Color.FromRgb(255, 128, 128));
            AddColor(ref items, Color.FromRgb(170, 128, 80));
            AddColor(ref items, Color.FromRgb(128, 64, 0));

            AddColor(ref items, Color.FromRgb(255, 255, 0));
            AddColor(ref items, Color.FromRgb(0, 255, 128));
            AddColor(ref items, Color.FromRgb(0, 128, 128));
            AddColor(ref items, Color.FromRgb(0, 64, 64));

            AddColor(ref items, Color.FromRgb(0, 255, 255));
            AddColor(ref items, Color.FromRgb(128, 128, 255));
            AddColor(ref items, Color.FromRgb(0, 128, 255));
            AddColor(ref items, Color.FromRgb(0, 64, 128));

            AddColor(ref items, Color.FromRgb(255, 0, 255));
            AddColor(ref items, Color.FromRgb(255, 0, 128));
            AddColor(ref items, Color.FromRgb(153, 0, 85));
            AddColor(ref items, Color.FromRgb(128, 0, 128));

            _control.cmbPenColors.ItemsSource = items;
            // The index counts entries as the combo box enumerates them. In insertion order, 12 is
            // the thirteenth AddColor call, (0, 0, 255). The change raises SelectionChanged, which
            // sends that color as PenColor.
            _control.cmbPenColors.SelectedIndex = 12;
        }
        
        /// <summary>
        /// Dictionary.Add throws ArgumentException if the color's text is already a key, which
        /// would stop InitPenColors before ItemsSource is set.
        /// </summary>
        private void AddColor(ref Dictionary<string, Color> result, Color color)
        {
            result.Add(color.ToString(), color);
        }

        private void ColorCombo_Changed(object sender, RoutedEventArgs e)
        {
            try
            {
                // SelectedItem is unboxed as the dictionary pair. A null selection makes the cast
                // throw, and the catch below only logs it.
                var selectedColor = (KeyValuePair<string, Color>)_control.cmbPenColors.SelectedItem;
                // Sends the color in the same string form that is used as its dictionary key.
                _control.ink.Controller.ExecuteCommand("PenColor", selectedColor.Value.ToString());
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        /// <summary>
        /// Reads each setting back from the wrapper so the toolbar matches the loaded content. The
        /// selection change in UpdatePenColor also fires ColorCombo_Changed, which sends that same
        /// color back as a PenColor command.
        /// </summary>
        private void InkWrapper_HtmlLoaded()
        {
            UpdateRecoMode();
            UpdatePenType();
            UpdatePenWidth();
            UpdatePenColor();
        }

        private void UpdateRecoMode()
        {
            var recoMode = _control.ink.Controller.InkWrapper.GetRecoMode();
            // Only the exact string Shape checks the toggle; any other mode, null included, leaves
            // it unchecked.
            Control.chkShape.IsChecked = recoMode == "Shape";
        }

        private void UpdatePenType()
        {
            // Each button is compared on its own, so an unrecognized pen type leaves all four
            // unchecked instead of keeping the earlier choice.
            var penType = _control.ink.Controller.InkWrapper.GetPenType();
            Control.chkPen.IsChecked = penType == "Pen";
            Control.chkBrush.IsChecked = penType == "Brush";
            Control.chkCutter.IsChecked = penType == "Cutter";
            Control.chkSelector.IsChecked = penType == "Selector";
        }

        private void UpdatePenWidth()
        {
            // Same pattern as UpdatePenType: a value other than PenWidth1 to PenWidth6 clears all
            // six buttons.
            var penWidth = _control.ink.Controller.InkWrapper.GetPenWidth();
            Control.chkPenWidth1.IsChecked = penWidth == "PenWidth1";
            Control.chkPenWidth2.IsChecked = penWidth == "PenWidth2";
            Control.chkPenWidth3.IsChecked = penWidth == "PenWidth3";
            Control.chkPenWidth4.IsChecked = penWidth == "PenWidth4";
            Control.chkPenWidth5.IsChecked = penWidth == "PenWidth5";
            Control.chkPenWidth6.IsChecked = penWidth == "PenWidth6";
        }

        private void UpdatePenColor()
        {
            var penColor = _control.ink.Controller.InkWrapper.GetPenColor();

            // Matches on the key text. If no entry matches, the previous selection stays.
            foreach (KeyValuePair<string, Color> item in _control.cmbPenColors.Items)
            {
                if (item.Key.ToString() == penColor)
                {
                    _control.cmbPenColors.SelectedIndex = _control.cmbPenColors.Items.IndexOf(item);
                    break;
                }
            }
        }
        #endregion Private methods

        #region Event handlers

        /// <summary>
        /// Turns a click into ExecuteCommand(CommandParameter, param). ToggleButton is tested
        /// before ButtonBase because it derives from it, and so does RadioButton. For toggles,
        /// param is checked when the button is now checked and empty otherwise, so turning a toggle
        /// off sends its command with an empty parameter.
        /// </summary>
        public void CommandButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var command = string.Empty;
                var param = string.Empty;

                if (sender is ToggleButton)
                {
                    var button = (ToggleButton)sender;
            
                    if (button.CommandParameter != null)
                    {
                        command = button.CommandParameter.ToString();

                        if (button.IsChecked == true)
                        {
                            param = "checked";
                        }
                    }                    
                }
                else if (sender is ButtonBase)
                {
                    var button = (ButtonBase)sender;

                    if (button.CommandParameter != null)
                    {
                        command = button.CommandParameter.ToString();
                    }
                }

                // A button with no CommandParameter gives an empty command, and the click sends
                // nothing.
                if (!String.IsNullOrEmpty(command))
                {
                    _control.ink.Controller.ExecuteCommand(command, param);
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        public void PenTypeButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the four pen type radio buttons are wired to this handler, so the cast holds
            // for every sender it gets.
            var btn = (RadioButton)sender;

            foreach (var btnPen in _penTypeButtons)
            {
                if (btnPen != sender)
                {
                    btnPen.IsChecked = false;
                }
            }

            // Forcing the clicked button checked means clicking the current pen type still leaves
            // one selected, and CommandButton_Click then sends param checked.
            btn.IsChecked = true;
            
            CommandButton_Click(sender, e);
        }

        /// <summary>
        /// This handler does not force the sender checked, so the parameter sent reflects whatever
        /// state the click itself left.
        /// </summary>
        public void PenWidthButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (var btnPen in _penWidthButtons)
            {
                if (btnPen != sender)
                {
                    btnPen.IsChecked = false;
                }
            }

            CommandButton_Click(sender, e);
        }

        #endregion Event handlers

        #region Private fields

        private readonly List<RadioButton> _penTypeButtons;
        private readonly List<RadioButton> _penWidthButtons;

        private bool _loaded;

        #endregion Private fields
    }
}

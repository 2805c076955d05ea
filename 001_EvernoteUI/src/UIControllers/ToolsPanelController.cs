/*
 * Runs the toolbar panel: it sends each button click to an application command, enables the
 * note-action buttons from a note count, spins the sync button's image while a sync runs, and
 * narrows the panel when the buttons don't fit. The constructor subscribes to sync, notebook, note
 * and list-selection events and measures the buttons once into _maxWidth, and Dispose removes
 * those subscriptions. Width is handled in two steps: ChangedToolsStyle raises GetNeedWidth with
 * the precomputed total for a style, and ChangedSize compares an available width with a needed
 * width and trims per-button widths until the panel fits. Events from the sync and note
 * controllers go through Invoke or BeginInvoke before they touch the controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Evernote.Core.Entities;
using Evernote.Common.Logging;
using Evernote.Core.Managers;
using Evernote.Core.NativeObjects;
using Evernote.UI.Controllers;
using Evernote.UI.Controls;
using Evernote.UI.Entities;
using Evernote.UI.Properties;
using Evernote.UI.Utils;

namespace Evernote.UI.UIControllers
{
    /// <summary>
    /// Wraps a ToolsPanel through BaseController; _control is that panel, and its tools child holds
    /// every button this controller reads or changes.
    /// </summary>
    public class ToolsPanelController : BaseController<ToolsPanel>
    {
        // мапа хранит ширину кнопок панели инструментов в зависимости от их размера
        // если ширина кнопки больше, чем ширина в мапе соответствующая размеру кнопок 
        // то панель надо уменьшить
        //
        private IDictionary<ButtonsTypeEnum, List<double>> _maxWidth;
        /// <summary>
        /// Each of these is the sum of one list in _maxWidth. They are filled once by the GetWidth*
        /// methods, and ChangedToolsStyle picks one of them by style.
        /// </summary>
        private double _needWidthForIconAndText;
        private double _needWidthForIcon;
        private double _needWidthForText;

        /// <summary>
        /// Raised only by ChangedToolsStyle, carrying the full width the chosen style needs; it is
        /// null-checked before raising because it may have no subscribers.
        /// </summary>
        public event Action<double> GetNeedWidth;

        /// <summary>
        /// The sync button's image and its rotation animation are looked up and built lazily, on
        /// the first sync start or stop, and then reused by SetRunningSync and SetStoppingSync.
        /// </summary>
        private Image _syncImage = null;
        DoubleAnimation _animation = null;
        /// <summary>
        /// Kept so that Dispose can unsubscribe from the same list view. The constructor
        /// dereferences it without a null check, so the note container controller must already be
        /// registered when this one is built.
        /// </summary>
        private readonly NoteContainerController _noteContainerController;

        public ToolsPanelController(ToolsPanel control)
            : base(control)
        {
            // Any visibility change of the panel resets the sync button's status; see
            // control_IsVisibleChanged.
            control.IsVisibleChanged += control_IsVisibleChanged;
            AddHandler(control.tools.btnSync, ButtonBase.ClickEvent, btn_Click);
            AddHandler(control.tools.btnNewNote, ButtonBase.ClickEvent, btn_Click);
            AddHandler(control.tools.btnAllNotes, ButtonBase.ClickEvent, btn_Click);
            AddHandler(control.tools.btnInkNote, ButtonBase.ClickEvent, btn_Click);
            // The webcam button gets a click handler only when webcam notes are enabled; otherwise
            // it is also collapsed a few steps below.
            if (AppCommands.IsWebCamEnabled)
            {
                AddHandler(control.tools.btnWebcamNote, ButtonBase.ClickEvent, btn_Click);
            }
            AddHandler(control.tools.btnDeleteNote, ButtonBase.ClickEvent, btn_Click);
            AddHandler(control.tools.btnTrunkNote, ButtonBase.ClickEvent, btn_Click);
            AddHandler(control.tools.btnMailNote, ButtonBase.ClickEvent, btn_Click);
            AddHandler(control.tools.btnPrintNote, ButtonBase.ClickEvent, btn_Click);
            AddHandler(control.tools.btnQuotaStatus, ButtonBase.ClickEvent, btn_Click);
            // Подписка на событие синхронизации
            SyncController.Instance.SyncFinished += Instance_SyncFinished;
            SyncController.Instance.SyncStarting += Instance_SyncStarting;
            NotebookController.Instance.UpdatedNotebookSource += Instance_UpdatedNotebookSource;
            AppCommands.Instance.ChangedToolsStyle += ChangedToolsStyle;
            _control.tools.btnWebcamNote.Visibility = AppCommands.IsWebCamEnabled ? Visibility.Visible : Visibility.Collapsed;
            _control.tools.btnTrunkNote.Visibility = ApplicationContext.IsEnabledTrunk ? Visibility.Visible : Visibility.Collapsed;

            // Delete, Mail and Print start disabled and stay that way until a selection change,
            // list load or deletion reports at least one note.
            _control.tools.btnDeleteNote.IsEnabled = _control.tools.btnMailNote.IsEnabled = _control.tools.btnPrintNote.IsEnabled = false;

            NoteController.Instance.NoteListLoadFinished += Instance_NoteListLoadFinished;
            NoteController.Instance.NoteDeleted += Instance_NoteDeleted;
            NoteController.Instance.NoteCreated += Instance_NoteCreated;
            NoteController.Instance.DisplayNoteChanging += Instance_DisplayNoteChanging;
            _noteContainerController = ExistingControllers.Instance.GetController<NoteContainerController>();
            _noteContainerController.Control.ListView.SelectionChanged += OnListViewSelectionChanged;

            // Button widths are measured here once, after the webcam and trunk visibility is set.
            // Nothing in this class measures them again later.
            LoadElementsIntoDictionary();
        }

        /// <summary>
        /// Unsubscribes from the singleton controllers and the list view before base disposal, so
        /// those long-lived objects neither keep this controller reachable nor call into it
        /// afterwards.
        /// </summary>
        public override void Dispose()
        {
            _control.IsVisibleChanged -= control_IsVisibleChanged;
            NoteController.Instance.NoteCreated -= Instance_NoteCreated;
            SyncController.Instance.SyncFinished -= Instance_SyncFinished;
            SyncController.Instance.SyncStarting -= Instance_SyncStarting;
            NoteController.Instance.NoteListLoadFinished -= Instance_NoteListLoadFinished;
            NoteController.Instance.NoteDeleted -= Instance_NoteDeleted;
            NoteController.Instance.DisplayNoteChanging -= Instance_DisplayNoteChanging;
            _noteContainerController.Control.ListView.SelectionChanged -= OnListViewSelectionChanged;
            AppCommands.Instance.ChangedToolsStyle -= ChangedToolsStyle;
            NotebookController.Instance.UpdatedNotebookSource -= Instance_UpdatedNotebookSource;

            base.Dispose();
        }

        private void Instance_UpdatedNotebookSource()
        {
            try
            {
                // Notebook data changed, so the new-note highlight check is queued at SystemIdle
                // priority and runs after the dispatcher's pending work.
                if (_control != null) BeginInvoke(new Action(ActivateNewNote), System.Windows.Threading.DispatcherPriority.SystemIdle);
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception);
            }
        }
        private void Instance_NoteCreated(Note arg1, NoteController.NoteCreatedAction arg2)
        {
            try
            {
                // A created note can change how many notes the notebook holds, so the highlight
                // check is queued the same way.
                if (_control != null) BeginInvoke(new Action(ActivateNewNote), System.Windows.Threading.DispatcherPriority.SystemIdle);
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception);
            }
        }

        private void OnListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {

                // SelectionChanged is raised on the UI thread, so the buttons are updated directly
                // here without Invoke.
                InternalSetButtonsEnabled();
                if (_control != null) BeginInvoke(new Action(ActivateNewNote), System.Windows.Threading.DispatcherPriority.SystemIdle);
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception);
            }
        }

        private void Instance_DisplayNoteChanging(Note note)
        {
            try
            {
                // Invoke waits until the buttons reflect the current selection; only then is the
                // highlight check queued.
                Invoke(new Action(InternalSetButtonsEnabled));
                if (_control != null) BeginInvoke(new Action(ActivateNewNote), System.Windows.Threading.DispatcherPriority.SystemIdle);
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception);
            }
        }

        private void Instance_NoteDeleted(IEnumerable<Note> arg1, NoteController.DeleteNotesReason arg2)
        {
            try
            {

                // After a deletion the selection count is read again from the note container,
                // which may disable the note-action buttons.
                Invoke(new Action(InternalSetButtonsEnabled));
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception);
            }
           
        }

        private void Instance_NoteListLoadFinished(NoteSource source, NoteSource arg2, int[] arg3, ReasonOfNoteLoad arg4)
        {
            try
            {
                // This uses the loaded source's Count rather than the selection, so any non-empty
                // list enables Delete, Mail and Print even when no note is selected.
                Invoke(new Action<int>(InternalSetButtonsEnabled), source.Count);
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception);
            }
            
           
        }



        private void InternalSetButtonsEnabled()
        {
            try
            {
                // The note container controller is looked up again on each call. If it isn't
                // registered, the buttons are left unchanged.
                var noteContainerController = ExistingControllers.Instance.GetController<NoteContainerController>();
                if (noteContainerController != null)
                    InternalSetButtonsEnabled(noteContainerController.GetSelectedNotes().Count);
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception);
            }
        }

        /// <summary>
        /// Keeps SyncingStatus.Activate on the new-note button's Tag. The tag becomes Activate
        /// while hints are enabled and the notebook with uid 0 holds exactly one note. It returns
        /// to None when it was Activate and that notebook no longer holds exactly one note. With
        /// hints off and no Activate tag, nothing is checked.
        /// </summary>
        private void ActivateNewNote()
        {
            try
            {
                // A Tag that isn't a SyncingStatus, including null, is treated as None.
                var tag = _control.tools.btnNewNote.Tag is SyncingStatus ? (SyncingStatus)_control.tools.btnNewNote.Tag : SyncingStatus.None;
                if (ApplicationContext.HintEnabled || tag == SyncingStatus.Activate)
                {
                    var notebook = Notebook.FindNotebookByUid(NotebookController.Instance.Notebooks, 0);
                    // Example: with one note the tag becomes Activate; with zero or two notes, or
                    // no notebook found, an Activate tag goes back to None.
                    if (notebook != null && notebook.Notes != null && notebook.Notes.Count() == 1)
                    {
                        if (tag != SyncingStatus.Activate)
                        {
                            _control.tools.btnNewNote.Tag = SyncingStatus.Activate;
                        }
                    }
                    else if (tag == SyncingStatus.Activate)
                    {
                        _control.tools.btnNewNote.Tag = SyncingStatus.None;
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception);
            }
        }
        private void InternalSetButtonsEnabled(int notesCount)
        {
            try
            {
                // Returns early once disposed, so a late event can't write to the buttons of a
                // disposed panel.
                if (Disposed)
                    return;
                // A count above 0 enables Delete, Mail and Print together; a count of 0 or less
                // disables all three.
                var noSelectedNote = notesCount > 0;
                _control.tools.btnDeleteNote.IsEnabled = _control.tools.btnMailNote.IsEnabled = _control.tools.btnPrintNote.IsEnabled = noSelectedNote;
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception);
            }
        }


        private void control_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (_control.tools != null && _control.tools.btnSync != null)
                {
                    // Whether the panel is shown or hidden, any Running or Failed mark on the sync
                    // button goes back to None. The rotation animation is not touched here.
                    _control.tools.btnSync.Tag = SyncingStatus.None;
                }
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception);
            }
        }

        /// <summary>
        /// Event тригирится когда приходит запрос на смену стиля кнопок
        /// </summary>
        /// <param name="obj">Тип кнопок</param>
        public void ChangedToolsStyle(ButtonsTypeEnum obj)
        {
            try
            {
                // Stores the style application-wide, then looks up the matching precomputed total.
                // Any other enum value leaves needWidth at 0. Example: IconOnly raises
                // GetNeedWidth with _needWidthForIcon.
                ApplicationContext.ToolbarButtonsType = obj;
                double needWidth = 0;
                if (obj == ButtonsTypeEnum.IconAndText) needWidth = _needWidthForIconAndText;
                else if (obj == ButtonsTypeEnum.IconOnly) needWidth = _needWidthForIcon;
                else if (obj == ButtonsTypeEnum.TextOnly) needWidth = _needWidthForText;
                if (GetNeedWidth != null)
                    GetNeedWidth(needWidth);
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception);
            }
        }

        /// <summary>
        /// Изменение ширины
        /// </summary>
        /// <param name="allowableWidth"> максимально возможная ширина панели инструментов</param>
        /// <param name="needWidth"> необходимая ширина панели инструментов при заданном размере кнопок</param>
        public void ChangedSize(double allowableWidth, double needWidth)
        {
            try
            {
                // When the available space is enough, the panel takes exactly the needed width.
                if (allowableWidth < needWidth)
                {
                    // Otherwise the current style's per-button widths are subtracted in list
                    // order, from quota status first to sync last, until the remainder fits. A
                    // style missing from the map leaves the width unchanged.
                    if (_maxWidth.ContainsKey(_control.tools.ButtonsType))
                    {
                        double width = needWidth;
                        var list = _maxWidth[_control.tools.ButtonsType];
                        double item;
                        // Example: needWidth 500, allowableWidth 380, list starting 100, 90. After
                        // the first item the width is 400 and still too wide; after the second it
                        // is 310, which fits, so the loop stops and the panel gets 310.
                        foreach (var t in list)
                        {
                            item = t;
                            width -= item;
                            if (width <= allowableWidth)
                            {
                                break;
                            }
                        }

                        // Clamped at 0 because a subtracted item can be larger than what remains,
                        // and WPF rejects a negative Width.
                        _control.Width = width > 0 ? width : 0;
                    }

                }
                else
                {
                    _control.Width = needWidth;
                }
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception);
            }
        }

        /// <summary>
        /// Кнопки панели инструментов трёх размеров: иконики и текст, иконки, текст. Чтобы не считать всякий раз их ширину
        /// при необходимости мы берём их из этой мапы.
        /// </summary>
        private void LoadElementsIntoDictionary()
        {
            try
            {
                // Always builds a new map. Each measurer catches and logs its own exceptions, so a
                // failure for one style doesn't stop the other styles from being measured.
                _maxWidth = new Dictionary<ButtonsTypeEnum, List<double>>();
                GetWidthIconAndText();
                GetWidthIcon();
                GetWidthText();
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception);
            }
            
        }

        private void Instance_SyncStarting(IntPtr sync, SyncHints flags)
        {
            try
            {
                // Invoke makes the animation start on the dispatcher thread that owns the button.
                Invoke(new Action(SetRunningSync));
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception);
            }
        }

        private void SetRunningSync()
        {
            try
            {
                // If the main window is hidden, the start is put off. The handler is removed and
                // then added again, so repeated sync starts leave only one subscription.
                // ToolsPanelController_IsVisibleChanged retries when the window's visibility
                // changes.
                Window window = GetMainWindow();
                if (window.IsVisible == false)
                {
                    window.IsVisibleChanged -= ToolsPanelController_IsVisibleChanged;
                    window.IsVisibleChanged += ToolsPanelController_IsVisibleChanged;
                    return;
                }
                if (_control != null)
                {
                    // Setting None first guarantees a Tag change notification even if the tag
                    // already held Running, because a dependency property raises no change when
                    // given its current value.
                    _control.tools.btnSync.Tag = SyncingStatus.None;
                    _control.tools.btnSync.Tag = SyncingStatus.Running;
                    if (_syncImage == null)
                    {
                        // The image is searched for in the button's visual tree only until it is
                        // found. If it isn't found, the method returns and the next sync start or
                        // stop searches again.
                        _syncImage = VisualTreeUtils.FindVisualChild<Image>(_control.tools.btnSync);
                        if (_syncImage == null)
                        {
                            return;
                        }
                        // A transform written in the button's template may be shared and frozen;
                        // the image then spins a copy of its own.
                        if (_syncImage.RenderTransform.IsFrozen)
                        {
                            _syncImage.RenderTransform = _syncImage.RenderTransform.Clone();
                        }
                    }
                    // One animation, 0 to 360 degrees over two seconds, is shared with
                    // SetStoppingSync, which only changes its RepeatBehavior.
                    if (_animation == null)
                    {
                        var timeSpan = TimeSpan.Parse("0:0:02");
                        _animation = new DoubleAnimation(0.0, 360.0, new Duration(timeSpan));
                    }
                    // Forever keeps the image turning until SetStoppingSync restarts the same
                    // animation with a repeat count of zero.
                    _animation.RepeatBehavior = RepeatBehavior.Forever;
                    if (_syncImage.RenderTransform != null)
                    {
                        // Calling BeginAnimation again replaces any animation already running on
                        // the angle, so repeated starts don't stack.
                        _syncImage.RenderTransform.BeginAnimation(RotateTransform.AngleProperty, _animation);
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception);
            }
        }

        void ToolsPanelController_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Acts once: it unsubscribes first and then calls SetRunningSync, which subscribes
                // again if the window is still hidden. It fires on any visibility change of the
                // window, not only when it is shown.
                Window window = GetMainWindow();
                window.IsVisibleChanged -= ToolsPanelController_IsVisibleChanged;
                SetRunningSync();
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception);
            }
        }



        /// <summary>
        /// Считает необходимую ширину панели ToolsPanel для отображения иконки и текста кнопок
        /// </summary>
        private void GetWidthIconAndText()
        {
            try
            {
                // Each button counts at the larger of its text width and its control width, and
                // quota status gets 2 extra. Webcam and trunk buttons that are disabled keep a
                // slot in the list with width 0.
                if (_maxWidth != null && !_maxWidth.ContainsKey(ButtonsTypeEnum.IconAndText))
                {
                    var iconsAndText = new List<double> {
                        Math.Max(GetWidth(Resources.Toolbar_QuotaStatus_label, _control.tools.btnQuotaStatus), GetActualWidthWithMargin(_control.tools.btnQuotaStatus))+2,
                        Math.Max(GetWidth(Resources.Toolbar_PrintNoteBtn_label, _control.tools.btnPrintNote),GetActualWidthWithMargin(_control.tools.btnPrintNote)),
                        Math.Max(GetWidth(Resources.Toolbar_EmailNoteBtn_label, _control.tools.btnMailNote), GetActualWidthWithMargin(_control.tools.btnMailNote)),
                        Math.Max(GetWidth(Resources.Toolbar_DeleteBtn_label,_control.tools.btnDeleteNote), GetActualWidthWithMargin(_control.tools.btnDeleteNote)),
                        Math.Max(GetWidth(Resources.Toolbar_AllNotesBtn_label, _control.tools.btnAllNotes), GetActualWidthWithMargin(_control.tools.btnAllNotes)),
                        AppCommands.IsWebCamEnabled ? Math.Max(GetWidth(Resources.Toolbar_WebCamNoteBtn_label,_control.tools.btnWebcamNote), GetActualWidthWithMargin(_control.tools.btnWebcamNote)) : 0, 
                        Math.Max(GetWidth(Resources.Toolbar_InkNoteBtn_label, _control.tools.btnInkNote), GetActualWidthWithMargin(_control.tools.btnInkNote)), 
                        Math.Max(GetWidth(Resources.Toolbar_NewNoteBtn_label,_control.tools.btnNewNote), GetActualWidthWithMargin(_control.tools.btnNewNote)),
                        ApplicationContext.IsEnabledTrunk ? Math.Max(GetWidth(Resources.Toolbar_TrunkBtn_label, _control.tools.btnTrunkNote), GetActualWidthWithMargin(_control.tools.btnTrunkNote)) : 0,
                        Math.Max(GetWidth(Resources.Toolbar_SyncBtn_label, _control.tools.btnSync), GetActualWidthWithMargin(_control.tools.btnSync))
                    };
                    // The sum is the total that ChangedToolsStyle reports for this style. The list
                    // order is the order in which ChangedSize trims.
                    _needWidthForIconAndText = iconsAndText.Sum();
                    _maxWidth.Add(ButtonsTypeEnum.IconAndText, iconsAndText);
                }
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception);
            }
            
        }
        /// <summary>
        /// Считает необходимую ширину панели ToolsPanel для отображения кнопок, имеющих только иконку
        /// </summary>
        private void GetWidthIcon()
        {
            try
            {
                // Icon-only widths come only from each control's size, again with 2 extra for
                // quota status and zeros for disabled webcam or trunk buttons.
                if (_maxWidth != null && !_maxWidth.ContainsKey(ButtonsTypeEnum.IconOnly))
                {
                    var icons = new List<double> {
                                                     GetActualWidthWithMargin(_control.tools.btnQuotaStatus) + 2,
                                                         GetActualWidthWithMargin(_control.tools.btnPrintNote),
                             GetActualWidthWithMargin(_control.tools.btnMailNote), GetActualWidthWithMargin(_control.tools.btnDeleteNote),
                        GetActualWidthWithMargin(_control.tools.btnAllNotes), AppCommands.IsWebCamEnabled ? GetActualWidthWithMargin(_control.tools.btnWebcamNote) : 0 , GetActualWidthWithMargin(_control.tools.btnInkNote),
                        GetActualWidthWithMargin(_control.tools.btnNewNote), ApplicationContext.IsEnabledTrunk ? GetActualWidthWithMargin(_control.tools.btnTrunkNote):0, GetActualWidthWithMargin(_control.tools.btnSync),
                            };
                    _needWidthForIcon = icons.Sum();
                    _maxWidth.Add(ButtonsTypeEnum.IconOnly, icons);
                }
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception);
            }
            
        }
        /// <summary>
        /// Возвращает ширину кнопки с учётом её внутренних и внешних отступов
        /// </summary>
        /// <param name="element">Кнопка</param>
        private static double GetActualWidthWithMargin(Control element)
        {
            // Uses the width stored in SizeUtils.WidthProperty when its string form parses as a
            // double, and ActualWidth otherwise. It then adds horizontal margins, padding and 4.
            // Example: stored 40, margins 2+2, padding 3+3 gives 40+4+6+4 = 54.
            double elementWidth;
            // The null check comes first so that ToString is never called on a missing value.
            if ((element.GetValue(SizeUtils.WidthProperty) == null) || (!double.TryParse(element.GetValue(SizeUtils.WidthProperty).ToString(), out elementWidth)))
            {
                elementWidth = element.ActualWidth;
            }
            return elementWidth + element.Margin.Left + element.Margin.Right + element.Padding.Left + element.Padding.Right + 4;
        }
        /// <summary>
        /// Считает необходимую ширину панели ToolsPanel для отображения текста в кнопках
        /// </summary>
        private void GetWidthText()
        {
            try
            {
                // Text-only widths use GetWidth alone. The list also has a slot for the note-info
                // label measured with the delete button's font, giving eleven entries where the
                // other styles have ten.
                if (_maxWidth != null && !_maxWidth.ContainsKey(ButtonsTypeEnum.TextOnly))
                {
                    var text = new List<double> 
                    {
                        GetWidth(Resources.Toolbar_QuotaStatus_label, _control.tools.btnQuotaStatus) + 2,
                        GetWidth(Resources.Toolbar_PrintNoteBtn_label, _control.tools.btnPrintNote),
                        GetWidth(Resources.Toolbar_EmailNoteBtn_label, _control.tools.btnMailNote), GetWidth(Resources.Toolbar_DeleteBtn_label, _control.tools.btnDeleteNote),
                        GetWidth(Resources.Toolbar_ShowNoteInfoBtn_label, _control.tools.btnDeleteNote), GetWidth(Resources.Toolbar_AllNotesBtn_label, _control.tools.btnAllNotes),
                        AppCommands.IsWebCamEnabled ? GetWidth(Resources.Toolbar_WebCamNoteBtn_label, _control.tools.btnWebcamNote) : 0, 
                        GetWidth(Resources.Toolbar_InkNoteBtn_label, _control.tools.btnInkNote),
                        GetWidth(Resources.Toolbar_NewNoteBtn_label, _control.tools.btnNewNote), 
                        ApplicationContext.IsEnabledTrunk ? GetWidth(Resources.Toolbar_TrunkBtn_label, _control.tools.btnTrunkNote) : 0,
                        GetWidth(Resources.Toolbar_SyncBtn_label, _control.tools.btnSync)
                    };
                    _needWidthForText = text.Sum();
                    _maxWidth.Add(ButtonsTypeEnum.TextOnly, text);
                }
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception);
            }
        }

        /// <summary>
        /// Рассчитывает ширину текста
        /// </summary>
        /// <param name="text">Текст для которого устанавливаем ширину</param>
        /// <param name="element">Кнопка</param>
        private static double GetWidth(string text, Control element)
        {
            // Measures the string with the button's own font, flow direction and size. It adds
            // horizontal margins, padding and 4, rounds up, and raises odd results to the next
            // even number. Example: 60.2 rounds up to 61 and becomes 62; 57.3 becomes 58 and stays
            // there.
            var widthText = Utils.TextUtils.GetTextWidth(text, element.FlowDirection, new Typeface(element.FontFamily, element.FontStyle, element.FontWeight, element.FontStretch), element.FontSize);
            double width = widthText + element.Margin.Left + element.Margin.Right + element.Padding.Left + element.Padding.Right + 4;
            width = Math.Ceiling(width);
            if (width % 2 != 0)
            {
                width = width + 1;//костыль, чтобы при округлении всех чисел, не уменьшать ширину и не появлялась линейка прокрутки. Все ширины должны быть чётные числа.
            }
            return width;
        }

        private void SetStoppingSync()
        {
            try
            {
                Window window = GetMainWindow();
                // Drops any start that was put off because the window was hidden when the sync
                // began.
                window.IsVisibleChanged -= ToolsPanelController_IsVisibleChanged;
                if (_control != null)
                {
                    // The highlight check is queued again, because the sync may have changed how
                    // many notes the notebook holds.
                    BeginInvoke(new Action(ActivateNewNote), System.Windows.Threading.DispatcherPriority.SystemIdle);
                    var bottomPanel = ExistingControllers.Instance.GetController(typeof(BottomPanelController)) as BottomPanelController;
                    // The sync button is marked Failed when the bottom panel controller is missing
                    // or reports Registering or InvalidToken; any other status clears it to None.
                    if (bottomPanel == null || bottomPanel.Status == SyncStatus.Registering || bottomPanel.Status == SyncStatus.InvalidToken)
                    {
                        _control.tools.btnSync.Tag = SyncingStatus.Failed;
                    }
                    else
                    {
                        _control.tools.btnSync.Tag = SyncingStatus.None;
                    }
                    if (_syncImage == null)
                    {
                        _syncImage = VisualTreeUtils.FindVisualChild<Image>(_control.tools.btnSync);
                        if (_syncImage == null)
                        {
                            return;
                        }
                        // A transform written in the button's template may be shared and frozen;
                        // the image then spins a copy of its own.
                        if (_syncImage.RenderTransform.IsFrozen)
                        {
                            _syncImage.RenderTransform = _syncImage.RenderTransform.Clone();
                        }
                    }
                    if (_animation == null)
                    {
                        var timeSpan = TimeSpan.Parse("0:0:02");
                        _animation = new DoubleAnimation(0.0, 360.0, new Duration(timeSpan));
                    }
                    // Restarting the shared animation with an iteration count of zero replaces the
                    // endless rotation started by SetRunningSync.
                    _animation.RepeatBehavior = new RepeatBehavior(0);
                    if (_syncImage.RenderTransform != null)
                    {
                        _syncImage.RenderTransform.BeginAnimation(RotateTransform.AngleProperty, _animation);
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception);
            }
        }
        private void Instance_SyncFinished(IntPtr sync, SyncHints flags)
        {
            try
            {
                // Invoke runs the stop logic on the dispatcher thread, matching how a sync start
                // is handled.
                Invoke(new Action(SetStoppingSync));
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception);
            }
        }

        /// <summary>
        /// One handler serves every toolbar button and picks the action by comparing the sender
        /// with each button; any other sender does nothing.
        /// </summary>
        private void btn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender == _control.tools.btnNewNote)
                {
                    Logger.Instance.Info(string.Format("CREATE NOTE: Creator - ToolsPanel;"));
                    AppCommands.Instance.CreateNewNote();
                }
                else if (sender == _control.tools.btnWebcamNote)
                {
                    AppCommands.Instance.CreateNewWebCamNote();
                }
                else if (sender == _control.tools.btnInkNote)
                {
                    AppCommands.Instance.CreateNewInkNote();
                }
                else if (sender == _control.tools.btnSync)
                {
                    AppCommands.Instance.Sync();
                }
                else if (sender == _control.tools.btnDeleteNote)
                {
                    // Delete goes through the note container controller rather than AppCommands.
                    // If that controller isn't registered, nothing happens.
                    var noteContainerController = ExistingControllers.Instance.GetController(typeof(NoteContainerController)) as NoteContainerController;
                    if (noteContainerController != null)
                        noteContainerController.DeleteSelectedNotes();
                }
                else if (sender == _control.tools.btnPrintNote)
                {
                    AppCommands.Instance.PrintSelectedNotes();
                }
                else if (sender == _control.tools.btnMailNote)
                {
                    // Email receives the window that contains this panel.
                    AppCommands.Instance.EmailSelectedNote(Window.GetWindow(_control));
                }
                else if (sender == _control.tools.btnAllNotes)
                {
                    AppCommands.Instance.SelectAllNotebooks();
                }
                else if (sender == _control.tools.btnTrunkNote)
                {
                    AppCommands.Instance.ShowTrunkWindow();
                }
                else if (sender == _control.tools.btnQuotaStatus)
                {
                    AppCommands.Instance.ShowAccountProperties();
                }
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception);
            }
        }
        
    }
}

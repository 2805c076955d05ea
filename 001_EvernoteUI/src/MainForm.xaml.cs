/*
 * Code-behind for the main window. It declares font properties for the source and note lists that
 * refuse null, and wires up the main form controller, note drag-and-drop and the toolbar's width
 * negotiation with the top panel. It also makes notification windows close when their opacity
 * reaches zero. A right-click on the top panel outside the search box tags the panel's context
 * menu, and the menu's open and close handlers use that tag so the menu stays open only after such
 * a click.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using Evernote.Common.Constants;
using Evernote.Common.Logging;
using Evernote.Core.Entities;
using Evernote.UI.Controllers;
using Evernote.UI.Dialogs;
using Evernote.UI.Utils;
using Evernote.UI.UIControllers;
using Evernote.UI.Controls;
using System.Windows.Input;
using Evernote.UI.Controls.CustomNotifyIcon;
using Evernote.UI.Entities;
using System.Windows.Media;

namespace Evernote.UI
{
  public partial class MainForm : System.Windows.Window
  {
    /// <summary>
    /// Defaults to Tahoma; OnSourceListFontChanged undoes any assignment of null.
    /// </summary>
    public static readonly DependencyProperty SourceListFontProperty = DependencyProperty.Register("SourceListFont", typeof(FontFamily), typeof(MainForm),
        new PropertyMetadata(new System.Windows.Media.FontFamily("Tahoma"), OnSourceListFontChanged));

    public FontFamily SourceListFont
    {
      get { return (FontFamily)GetValue(SourceListFontProperty); }
      set { SetValue(SourceListFontProperty, value); }
    }

    public static readonly DependencyProperty SourceListFontSizeProperty = DependencyProperty.Register("SourceListFontSize", typeof(FontSize), typeof(MainForm),
        new PropertyMetadata(new Core.Entities.FontSize(12, 12)));
    
    public FontSize SourceListFontSize
    {
      get { return (FontSize)GetValue(SourceListFontSizeProperty); }
      set { SetValue(SourceListFontSizeProperty, value); }
    }

    static void OnSourceListFontChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      // Setting null restores the previous family; that assignment re-enters this callback with a
      // non-null value, so it stops after one round.
      if (e.NewValue == null)
      {
        MainForm t = (MainForm)d;
        t.SourceListFont = (FontFamily)e.OldValue;
      }
    }

    /// <summary>
    /// Same null-reverting rule as the source-list font, with Segoe UI as the default.
    /// </summary>
    public static readonly DependencyProperty NoteListFontProperty = DependencyProperty.Register("NoteListFont", typeof(FontFamily), typeof(MainForm),
        new PropertyMetadata(new System.Windows.Media.FontFamily("Segoe UI"), OnNoteListFontChanged));

    public FontFamily NoteListFont
    {
      get { return (FontFamily)GetValue(NoteListFontProperty); }
      set { SetValue(NoteListFontProperty, value); }
    }

    public static readonly DependencyProperty NoteListFontSizeProperty = DependencyProperty.Register("NoteListFontSize", typeof(FontSize), typeof(MainForm),
        new PropertyMetadata(new Core.Entities.FontSize(12, 12)));

    public FontSize NoteListFontSize
    {
      get { return (FontSize)GetValue(NoteListFontSizeProperty); }
      set { SetValue(NoteListFontSizeProperty, value); }
    }
    
    static void OnNoteListFontChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (e.NewValue == null)
      {
        MainForm t = (MainForm)d;
        t.NoteListFont = (FontFamily)e.OldValue;
      }
    }

    public MainForm()
    {
        System.Windows.Forms.Application.EnableVisualStyles();
        InitializeComponent();
        MainFormController control = new MainFormController(this);
        // The drag-and-drop controller receives the note container's controller plus the tag list,
        // notebook list, trash panel, note view and notes panel.
        new NoteDragDropController(container.Controller, tagList, notebookList, trashPanel, noteView, pnlNotes);
        // Overrides Opacity metadata for every NotifyWindow so the value inherits down the element
        // tree and DetailedPropertyChanged closes such a window once its opacity becomes 0.
        System.Windows.UIElement.OpacityProperty.OverrideMetadata(typeof(NotifyWindow),
                                                                  new FrameworkPropertyMetadata((Double)1, FrameworkPropertyMetadataOptions.Inherits, DetailedPropertyChanged));

        mainMenu.miEncryptSeparator.Visibility = Visibility.Collapsed;

        AppCommands.Instance.ChangedToolsStyle += Instance_ChangedToolsStyle;
        pnlTop.MouseUp += new MouseButtonEventHandler(pnlTop_MouseUp);
        // The toolbar reports the width it needs and the top panel reports resizes; both feed
        // ChangedSize with the width of the panel's first column.
        toolsPanel.GetNeedWidth += toolsPanel_GetNeedWidth;
        pnlTop.SizeChanged += pnlTop_SizeChanged;
    }

    /// <summary>
    /// The width the toolbar's button style needs, as the toolbar last asked.
    /// </summary>
    double _toolsNeedWidth;

    /// <summary>
    /// The toolbar takes the width its button style needs, or the width the top panel leaves it
    /// beside the view switcher and search, less whole buttons; again whenever the panel resizes.
    /// </summary>
    void toolsPanel_GetNeedWidth(double needWidth)
    {
      _toolsNeedWidth = needWidth;
      toolsPanel.Controller.ChangedSize(pnlTop.ColumnDefinitions[0].ActualWidth, needWidth);
    }

    void pnlTop_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      // The toolbar's controller comes with its Loaded, after the panel's first size.
      if (toolsPanel.Controller != null)
      {
        toolsPanel.Controller.ChangedSize(pnlTop.ColumnDefinitions[0].ActualWidth, _toolsNeedWidth);
      }
    }

    static void pnlTop_MouseUp(object sender, MouseButtonEventArgs e)
    {
      try
      {
        // Clicks in the search box leave the menu untagged, so OnTopPanelContextMenuOpened closes
        // it at once.
        if (e.Source is Search)
        {
          return;
        }

        FrameworkElement pnlTop = (FrameworkElement)sender;
        if (pnlTop != null &&
          pnlTop.ContextMenu != null &&
          e.ChangedButton == MouseButton.Right)
        {
          // Tagging the menu with the panel is what lets it stay open; only right-button releases
          // set the tag.
          pnlTop.ContextMenu.Tag = pnlTop;
        }
      }
      catch (Exception exc)
      {
        Logger.Instance.Error(exc);
      }
    }

    void Instance_ChangedToolsStyle(ButtonsTypeEnum obj)
    {
      toolsPanel.tools.ButtonsType = obj;

      // Exactly one of the three style items stays checked, matching the style just applied.
      miIconAndText.IsChecked = (obj == ButtonsTypeEnum.IconAndText);
      miIconOnly.IsChecked = (obj == ButtonsTypeEnum.IconOnly);
      miTextOnly.IsChecked = (obj == ButtonsTypeEnum.TextOnly);
    }

    static void DetailedPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
      try
      {
        // Convert here is System.Convert; any value other than exactly zero is ignored, e.g. 0.5
        // does nothing.
        if (Convert.ToDouble(e.NewValue) == 0)
        {
          Action a = new Action(((Window)dependencyObject).Close);
          a();
        }
      }
      catch (Exception exc)
      {
        Logger.Instance.Error( exc );
      }
    }

    private void CmContext_OnClosed(object sender, RoutedEventArgs e)
    {
      try
      {
        ContextMenu cmContext = (ContextMenu)sender;
        // Clearing the tag means the next opening without a fresh right-click closes at once; the
        // opacity of 0 is set back to 1 when the menu next opens.
        cmContext.Tag = null;
        cmContext.Opacity = 0;
      }
      catch (Exception exc)
      {
        Logger.Instance.Error(exc);
      }
    }


    private void OnTopPanelContextMenuOpened(object sender, RoutedEventArgs e)
    {
      try
      {
        ContextMenu cmContext = (ContextMenu)sender;

        // An untagged menu is closed again at once, yet the rest of the handler still runs,
        // refreshing the check marks from the toolbar's current style.
        if (cmContext.Tag == null)
        {
          cmContext.IsOpen = false;
        }

        cmContext.IsEnabled = true;
        cmContext.Opacity = 1;

        miIconAndText.IsChecked = (toolsPanel.tools.ButtonsType == ButtonsTypeEnum.IconAndText);
        miIconOnly.IsChecked = (toolsPanel.tools.ButtonsType == ButtonsTypeEnum.IconOnly);
        miTextOnly.IsChecked = (toolsPanel.tools.ButtonsType == ButtonsTypeEnum.TextOnly);        
      }
      catch (Exception exc)
      {
        Logger.Instance.Error(exc);
      }
    }
  }
}

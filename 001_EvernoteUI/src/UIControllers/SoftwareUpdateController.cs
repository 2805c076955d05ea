/*
 * Drives a software-update dialog that shows the available version and a description, and
 * downloads and installs the update on request. The constructor fills the form, wires its buttons
 * and window events, and subscribes to the shared ApplicationUpdater's download events. Download
 * runs on a background thread; its progress, completion and error events reach the form through
 * Invoke. Closing the form cancels the download, unsubscribes from the updater and clears
 * CheckIsActive. Positioning is one-shot: on first resize the dialog is placed relative to the
 * sign-in video dialog if one exists, otherwise its owner.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Evernote.Common.Logging;
using Evernote.UI.Dialogs;
using Evernote.UI.Properties;
using Evernote.UI.UpdaterBlock;
using Window = System.Windows.Window;

namespace Evernote.UI.UIControllers
{
  public class SoftwareUpdateController : BaseController<SoftwareUpdateForm>
  {
    private bool _totalSet;
    public static bool InstallingUpdates = false;

    /// <summary>
    /// Cached at construction so each progress event reuses one delegate to the form's SetProgress
    /// when it goes through Invoke.
    /// </summary>
    private readonly Action<double> _setProgress;

    public SoftwareUpdateController(SoftwareUpdateForm control) : base(control)
    {
      control.SizeChanged += control_SizeChanged;
      string version, rev;
      ApplicationUpdater.Instance.GetVersionAndRevision(out version, out rev);
      string fullVersion = string.Format("{0} ({1})", version, rev);
      control.tbUpdateInfo.Text = string.Format(Resources.SoftwareUpdateForm_UpdatesFoundFormat, fullVersion);
      AddHandler(control.btnCancel, ButtonBase.ClickEvent, btnCancel_Click);
      AddHandler(control.btnDownload, ButtonBase.ClickEvent, btnDownload_Click);
      control.Closed += control_Closed;
      control.Closing += control_Closing;
      _setProgress = control.SetProgress;
      control.StateChanged += control_StateChanged;
      SubscribeToUpdaterEvents();
      _control.lblDescription.AllowWebBrowserDrop = false;
      _control.lblDescription.IsWebBrowserContextMenuEnabled = false;
    }

    /// <summary>
    /// Detaches the owner's StateChanged handler before clearing Owner, so a later change in the
    /// former owner's state cannot reach this form.
    /// </summary>
    private void control_Closing( object sender, CancelEventArgs e )
    {
      try
      {
        if ( Control.Owner != null )
        {
          Control.Owner.StateChanged -= control_StateChanged;
        }
        Control.Owner = null;
      }
      catch ( Exception ex )
      {
        Logger.Instance.Error( ex );
      }
    }

    /// <summary>
    /// Runs only once, because it removes itself first. If the target window is not loaded yet,
    /// positioning is deferred to its Loaded event.
    /// </summary>
    void control_SizeChanged( object sender, SizeChangedEventArgs e )
    {
      try
      {
        _control.SizeChanged -= control_SizeChanged;

        SignInWithVideoDialogController signInWithVideoDialogController = ExistingControllers.Instance.GetController<SignInWithVideoDialogController>();
        Window relativeWindow = _control.Owner;
        if ( signInWithVideoDialogController != null )
        {
          relativeWindow = signInWithVideoDialogController.Control;
        }

        if ( !relativeWindow.IsLoaded )
        {
          relativeWindow.Loaded += new RoutedEventHandler( relativeWindow_Loaded );
        }
        else
        {
          BaseWindowDecorator.AdjustDialogPosition( Control, relativeWindow );
          Control.Activate();
        }
      }
      catch ( Exception ex )
      {
        Logger.Instance.Error( ex );
      }
    }

    void relativeWindow_Activated(object sender, EventArgs e)
      {
      try
      {
        Window window = (Window)sender;
        window.Activated -= relativeWindow_Activated;
        Control.Activate();
      }
      catch (Exception ex)
      {
        Logger.Instance.Error(ex);
      }
      finally
      {
        Control.Topmost = false;
    }
      }

    /// <summary>
    /// Places the dialog once the target window loads and keeps it Topmost until that window's
    /// first Activated event. The Activated handler clears Topmost in its finally block, so the
    /// dialog is not left above other windows.
    /// </summary>
    void relativeWindow_Loaded( object sender, RoutedEventArgs e )
    {
      try
      {
        Window window = ( Window )sender;
        window.Loaded -= relativeWindow_Loaded;
        window.Activated += relativeWindow_Activated;
        Control.Topmost = true;
        BaseWindowDecorator.AdjustDialogPosition( Control, window );
        Control.Activate();
      }
      catch ( Exception ex )
      {
        Logger.Instance.Error( ex );
      }
    }

    /// <summary>
    /// Detaches from the previous owner before switching. StateChanged is hooked only while the new
    /// owner is minimized, so the dialog is shown when the owner next changes state, such as on
    /// restore.
    /// </summary>
    public void SetOwner( Window owner )
    {
      if ( _control.Owner != null )
      {
        _control.Owner.StateChanged -= control_StateChanged;
      }
      _control.Owner = owner;
      if (_control.Owner != null && _control.Owner.WindowState == WindowState.Minimized)
      {
        _control.Owner.StateChanged += control_StateChanged;
      }
    }

    /// <summary>
    /// One-shot: it unsubscribes before showing the form, so later owner state changes do not call
    /// Show again.
    /// </summary>
    void control_StateChanged( object sender, EventArgs e )
    {
      _control.Owner.StateChanged -= control_StateChanged;
      _control.Show();
    }

    private void SetWindowState()
    {
      try
      {
        // Mirrors the main window: minimized if it is minimized, otherwise Normal, so the dialog
        // never ends up maximized here.
        _control.WindowState = BaseController.GetMainWindow().WindowState == WindowState.Minimized ? WindowState.Minimized : WindowState.Normal;
      }
      catch ( Exception ex )
      {
        Logger.Instance.Error( ex );
      }
    }

    /// <summary>
    /// Clears CheckIsActive and removes the handlers this controller added before disposing the
    /// description browser and calling the base Dispose.
    /// </summary>
    public override void Dispose()
    {
      ApplicationUpdater.Instance.CheckIsActive = false;
      if (_control.Owner != null)
      {
        _control.Owner.StateChanged -= control_StateChanged;
      }
      _control.Closed -= control_Closed;
      _control.Closing -= control_Closing;
      _control.lblDescription.Dispose();
      base.Dispose();
    }

    private void SafeEnableDownloadButton( bool value )
    {
      Action<bool> ed = EnableDownloadButton;
      Invoke( ed, value );
    }

    /// <summary>
    /// The form builds its own Controller, so the caller gets the controller already bound to the
    /// new form. A null or empty description leaves the description area unchanged.
    /// </summary>
    public static SoftwareUpdateController CreateForm( string description )
    {
      SoftwareUpdateForm form = new SoftwareUpdateForm();
      form.Controller.SetDescription( description );
      return form.Controller;
    }

    private void SetDescription( string description )
    {
      try
      {
        if ( !string.IsNullOrEmpty( description ) )
        {
          _control.lblDescription.DocumentText = description;
        }
      }
      catch ( Exception ex )
      {
        Logger.Instance.Error( ex );
      }
    }

    /// <summary>
    /// Order matters: a download still in progress is cancelled before the updater events are
    /// dropped, and CheckIsActive is cleared last.
    /// </summary>
    private void control_Closed(object sender, EventArgs e)
    {
      try
      {
        Control.Owner = null;
        ApplicationUpdater.Instance.CancelDownload();
        DescribeFromUpdaterEvents();
        ApplicationUpdater.Instance.CheckIsActive = false;
      }
      catch (Exception ex)
      {
        Logger.Instance.Error(ex);
      }
    }

    /// <summary>
    /// The download and install run on a background thread so the UI stays responsive, and
    /// IsBackground keeps that thread from holding the process open on exit. The button is disabled
    /// so a second click cannot start another download. It is re-enabled only by the error handler.
    /// </summary>
    private void btnDownload_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        new System.Threading.Thread( DownloadUpdatesThread ) { Name = "DownloadAndInstallUpdates", IsBackground = true }.Start();
        SafeEnableDownloadButton( false );
      }
      catch ( Exception ex )
      {
        Logger.Instance.Error( ex );
      }
    }

    private void DownloadUpdatesThread()
    {
      try
      {
        ApplicationUpdater.Instance.DownloadAndInstallUpdates();
      }
      catch ( Exception ex )
      {
        Logger.Instance.Error( ex );
      }
    }
    
    private void SubscribeToUpdaterEvents()
    {
      ApplicationUpdater.Instance.DownloadStarted += Instance_DownloadStarted;
      ApplicationUpdater.Instance.DownloadProgress += Instance_DownloadProgress;
      ApplicationUpdater.Instance.DownloadCompleted += Instance_DownloadCompleted;
      ApplicationUpdater.Instance.DownloadError += Instance_DownloadError;
    }

    private void DescribeFromUpdaterEvents()
    {
      ApplicationUpdater.Instance.DownloadStarted -= Instance_DownloadStarted;
      ApplicationUpdater.Instance.DownloadProgress -= Instance_DownloadProgress;
      ApplicationUpdater.Instance.DownloadCompleted -= Instance_DownloadCompleted;
      ApplicationUpdater.Instance.DownloadError -= Instance_DownloadError;
    }

    /// <summary>
    /// Restores the dialog so the user can retry: the button is enabled again, the bar returns to
    /// 0, and the error message is shown through Invoke.
    /// </summary>
    private void Instance_DownloadError( Exception obj )
    {
      try
      {
        SafeEnableDownloadButton( true );
        SetCurrentProgressValue( 0 );
        Invoke( new Action( FireUpdateDownloadError ) );
      }
      catch ( Exception ex )
      {
        Logger.Instance.Error( ex );
      }
    }

    private void FireUpdateDownloadError()
    {
      try
      {
        MessageBoxController mbc = MessageBoxController.CreateOkMessageBox( Control, Resources.SoftwareUpdateController_CantDownloadUpdate, true );
        mbc.ShowDialog();
      }
      catch ( Exception ex )
      {
        Logger.Instance.Error( ex );
      }
    }

    /// <summary>
    /// Forces a full bar even when the last progress event reported less than 100 percent.
    /// </summary>
    private void Instance_DownloadCompleted( UpdaterDownloadData obj )
    {
      try
      {
        SetMaximumProgressValue( 100 );
        SetCurrentProgressValue( 100 );
      }
      catch ( Exception ex )
      {
        Logger.Instance.Error( ex );
      }
    }

    private void Instance_DownloadStarted()
    {
    }

    /// <summary>
    /// The bar's maximum is set to 100 once, on the first event, because percents is used as the
    /// value and total and transfered are ignored. For example, percents 37 gives 37 of 100.
    /// </summary>
    private void Instance_DownloadProgress( long total, long transfered, int percents )
    {
      try
      {
        if ( !_totalSet )
        {
          SetMaximumProgressValue( 100 );
          _totalSet = true;
        }
        SetCurrentProgressValue( percents );
      }
      catch ( Exception ex )
      {
        Logger.Instance.Error( ex );
      }

    }

    /// <summary>
    /// Updater events can arrive after the dialog has closed, so calls are dropped once shutdown
    /// has begun or the controller is disposed.
    /// </summary>
    private void SetCurrentProgressValue( long value )
    {
      if ( IsShuttingDown || Disposed )
        return;

      Invoke( _setProgress, value );
    }

    private void EnableDownloadButton( bool value )
    {
      _control.btnDownload.IsEnabled = value;
    }

    private void SetMaximumProgressValue( long total )
    {
      if ( IsShuttingDown || Disposed )
        return;

      Action<double> sp = _control.SetMaximumProgressValue;
      Invoke( sp, total );
    }

    private void btnCancel_Click( object sender, RoutedEventArgs e )
    {
          try
          {
            _control.Close();
          }
          catch ( Exception ex )
          {
            Logger.Instance.Error( ex );
      }
    }

    /// <summary>
    /// Restores and activates only when there is an owner that is not minimized and the controller
    /// is still live. Otherwise the current window state is kept.
    /// </summary>
    private void ActivateNormalState()
    {
      try
      {
        if ( _control.Owner != null && _control.Owner.WindowState != WindowState.Minimized && !Disposed )
        {
          _control.WindowState = WindowState.Normal;
          _control.Activate();
        }
      }
      catch ( Exception ex )
      {
        Logger.Instance.Error( ex );
      }
    }

    /// <summary>
    /// Queues the activation through BeginInvoke instead of running it in the caller's call.
    /// </summary>
    public void ActivateNormalStateInternal()
    {
      try
      {
        Action ans = ActivateNormalState;
        BeginInvoke( ans );
      }
      catch ( Exception ex )
      {
        Logger.Instance.Error( ex );
      }
    }
  }
}

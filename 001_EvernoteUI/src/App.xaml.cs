/*
 * Starts the desktop application and tears it down. Main checks that the required DLLs sit in the
 * application directory and handles a /showlogs launch that only opens the log folder. It then
 * calls RunApp, which builds the App; the App's constructor sets up logging, a single-instance
 * check over IPC, exception handlers, controllers and culture before any window exists. RunApp
 * then reads the remaining switches, picks the first window and runs the message loop.
 * Application_Exit releases the IPC server, the application controller and the task processor in
 * turn. If another instance already runs, the constructor hands the arguments to it and sets
 * ShouldQuit, and RunApp does nothing more.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Globalization;
using System.Threading;
using System.IO;

using Evernote.Common.Logging;
using Evernote.UI.Controllers;
using Evernote.Core.TaskProcessorCore;
using Evernote.Core.Managers;
using Evernote.Core.TaskProcessorCore.Database;
using Evernote.Core.IPC;
using Evernote.UI.Utils;
using Evernote.UI.Properties;
using Evernote.UI.Entities;
using Evernote.Core.Entities;
using Evernote.UI.Dialogs;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Windows.Controls;
using Evernote.UI.UIControllers;
using System.Reflection;
using Evernote.Common.Utils;
using Evernote.Common.Constants;
using System.Windows.Interop;
using Evernote.Core;
using Evernote.Core.NativeObjects;

namespace Evernote.UI
{
  /// <summary>
  /// Interaction logic for App.xaml
  /// </summary>
  public partial class App : Application
  {
    /// <summary>
    /// Sends the shared Logger's output to GlobalWrapper.LogStr; InitLogging installs it before any
    /// other setup step can log.
    /// </summary>
    public class LogWrapper : ILogger
    {
      public void Log(string str)
      {
        GlobalWrapper.LogStr(str);
      }
    }

    /// <summary>
    /// Set by the constructor when another instance already owns the application; RunApp then
    /// returns without starting WPF.
    /// </summary>
    public bool ShouldQuit { get; protected set; }

    [STAThread]
    public static void Main(string[] args)
    {
      WinAPI.InternetErrorDlg(WinAPI.GetDesktopWindow(), IntPtr.Zero, 0, 0, IntPtr.Zero);

      // The DLL check runs first, so a missing file stops the process even when /showlogs was
      // passed.
      if (!CheckDllsOnStartup())
      {
        return;
      }

      if (OpenLogFolder(args))
      {
        return;
      }

      RunApp(args);
    }

    private static bool OpenLogFolder(string[] args)
    {
      try
      {
        // Only the first argument is checked, case-insensitively: "/ShowLogs" opens the log folder
        // in the shell and ends the process, while the same switch in a later position is ignored
        // here.
        if (args != null && args.Length > 0)
        {
          string param = args[0];
          if (!String.IsNullOrEmpty(param))
          {
            if (param.ToLower() == "/showlogs")
            {
              Process.Start(GlobalWrapper.GetLogPath());

              return true;
            }
          }
        }
      }
      catch( Exception exception )
      {
        Logger.Instance.Error( exception );
      }

      return false;
    }

    private static bool CheckDllsOnStartup()
    {
      try
      {
        CheckDlls();
      }
      catch( DllNotFoundException ex )
      {
        // The message box shows the full exception text, including the missing file name, and
        // startup stops; if the box itself throws, the error is dropped and the method returns
        // true, so startup continues.
        try
        {
          MessageBoxController mbox = MessageBoxController.CreateMessageBoxSmall( BaseController.GetMainWindow(), ex.ToString(), MessageBoxButton.OK );

          mbox.ShowDialog();

          return false;
        }
        catch
        {
        }
      }

      return true;
    }

    private static void RunApp(string[] args)
    {
      App app = new App(args);

      bool startWithSigningInDlg = false;

      if( !app.ShouldQuit )
      {
        if( args != null )
        {
          foreach( string str in args )
          {
            if( str != null )
            {
              // Switches are lowercased and trimmed before matching, so " /NoSignInVideo" also
              // counts; unknown switches fall through silently.
              string arg = str.ToLower().Trim();
              
              switch( arg )
              {
              case "/nosigninvideo":
                SignInWithVideoDialogController.DisableSignInVideo = true;
                break;

              case "/justsignindlg":
                startWithSigningInDlg = true;
                break;
              }

              // "/del:<path>" deletes that file if it exists; the path is the lowercased, trimmed
              // text after the prefix, e.g. "/DEL:C:\Temp\a.tmp" deletes "c:\temp\a.tmp". Any
              // failure is swallowed so startup goes on.
              if( arg.StartsWith( "/del:" ) )
              {
                try
                {
                  arg = arg.Substring( "/del:".Length );
                  
                  if( !String.IsNullOrEmpty( arg ) )
                  {
                    if( File.Exists( arg ) )
                    {
                      File.Delete( arg );
                    }
                  }
                }
                catch
                {
                }
              }
            }
          }
        }

        // Application resources are loaded here, after the switches are read and before the first
        // window is created below.
        app.InitializeComponent();

        MainFormController.StartClipperPump();

        ControllerMap map = ControllerMap.Instance;

        Window mainWindow;

        // /justsignindlg makes the sign-in dialog the first window in place of the main form;
        // either way, closing that window saves state through form_Closed.
        if( startWithSigningInDlg )
        {
          mainWindow = SignInWithVideoDialogController.CreateDialog(null).Control;
        }
        else
        {
          mainWindow = new MainForm();
        }

        // The controller gets the arguments and the working directory, the same pair a second
        // instance forwards over IPC in CheckForSingletone.
        ApplicationController.Instance.SendArguments(args, System.Environment.CurrentDirectory);

        try
        {
          Thread.CurrentThread.Name = "MainThread";
        }
        catch (Exception ex)
        {
          Logger.Instance.Error(ex);
        }

        mainWindow.Closed += form_Closed;

        app.Run(mainWindow);
      }
    }

    private static void form_Closed(object sender, EventArgs e)
    {
      Window wnd = (Window)sender;
      // Detaches itself before asking the controller to save application state.
      wnd.Closed -= form_Closed;

      ApplicationController.Instance.SaveOnExit();
    }

    public App(string[] args)
    {
      try
      {
        // Logging comes first so a failure in any later step reaches the log; such a failure skips
        // the rest of the constructor but leaves ShouldQuit false.
        InitLogging();

        if (!CheckForSingletone(args))
        {
          ShouldQuit = true;
          return;
        }

        InitExceptionHandling();

        Logger.Instance.Info("Advanced chrome logging is turned " + (ApplicationContext.EnableFullINetLogging ? "ON" : "OFF"));

        InitControllers();
        try
        {
          // Registers the transfer object at the location that a later instance's
          // CheckForSingletone activates, which is how a second launch reaches this one; if
          // registration fails, the error is logged and the app runs without that hand-off.
          _server = new IPCServer();
          _server.RegisterServer();
          _server.RegisterObject(typeof(IPCTransferObject), IPCServer.IPCTransferObjectLocation);

          _applicationController.SetIPCServer(_server);
        }
        catch (Exception ex)
        {
          Logger.Instance.Error(ex);
        }

        GlobalCallbackManager mgr = _applicationController.Facade.GlobalCallbackManager;

        // Reading Instance forces the singleton to be created now; the value itself is unused.
        var dummy = QueryDefinitionController.Instance;
        // The auto-sync worker follows each database open and close from here on; the proxy
        // and server credentials the web requests ask for come from the user.
        var syncThread = SyncThread.Instance;
        CustomWebClient.OnProxyCredentialsRequested += ProvideProxyCredentialsController.RequestCredentials;

        // Resources, the constants' language and the facade follow the user's chosen language,
        // while the thread's UI culture is pinned to en-US.
        string currLang = Entities.ApplicationContext.CurrentLanguage;
        UI.Properties.Resources.Culture = new CultureInfo(currLang);
        ApplicationConstants.Language = new CultureInfo(currLang);
        _applicationController.Facade.UiCulture = new CultureInfo(currLang);

        Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");

        NativeResourcesComposer.SetNativeResources();
      }
      catch (Exception exce)
      {
        Logger.Instance.Error(exce);
      }
    }

    private void InitLogging()
    {
      try
      {
        Logger.Instance.SetLogger(new LogWrapper());
        // From here on, any DllNotFoundException the logger handles calls DllNotFound, which shuts
        // the dispatcher down.
        Logger.Instance.AddExceptionHandler(typeof(DllNotFoundException), DllNotFound);
      }
      catch (Exception e)
      {
        Logger.Instance.Error(e);
      }
    }

    private static void CheckDlls()
    {
      // Each fixed native DLL, then each referenced assembly whose lowercased name begins with the
      // prefix tested below, must exist in the application directory; the first missing file is
      // thrown as DllNotFoundException with its file name as the message.
      string[] filesToCheck = new string[] 
      {
        "chromium.dll",
        "icudt42.dll",
        "Evernote.NativeCore.dll",
      };

      foreach (var fileToCheck in filesToCheck)
      {
        if (!File.Exists(Path.Combine(ApplicationConstants.ApplicationDirectory, fileToCheck)))
        {
          throw new DllNotFoundException(fileToCheck);
        }
      }
      Assembly asm = Assembly.GetExecutingAssembly();

      AssemblyName[] asmReferences = asm.GetReferencedAssemblies();
      foreach (AssemblyName asmReference in asmReferences)
      {
        if (asmReference.Name.ToLower().StartsWith("evernote."))
        {
          // Assembly names map to files by adding ".dll"; e.g. a reference named X.Core is looked
          // up as X.Core.dll.
          string assemblyName = asmReference.Name + ".dll";
          if (!File.Exists(Path.Combine(ApplicationConstants.ApplicationDirectory, assemblyName)))
          {
            throw new DllNotFoundException(assemblyName);
          }
        }
      }
    }

    private static string GetDefaultLogPath()
    {
      string currentLogPath = Path.Combine(
                           Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                           @"Evernote\Evernote\Logs");
      return Path.Combine(currentLogPath, @"current.log");
    }

    // kick off on catched exception
    private void DllNotFound(Exception exception)
    {
      // Only the dispatcher is shut down; the exception is not rethrown here.
      if ((Dispatcher != null))
      {
        Dispatcher.InvokeShutdown();
      }
    }

    private void InitSpellChecker()
    {
      try
      {
        // Queues creation of the spell-check controller on the task processor instead of running
        // it inline; _processor must already be set by InitControllers.
        Action initSpellCheckerTask = InitSpellCheckerTask;
        LazyTask initSpellCheckerAction = new LazyTask(initSpellCheckerTask);
        _processor.PushTask(initSpellCheckerAction);
      }
      catch (Exception e)
      {
        Logger.Instance.Error(e);
      }
    }

    private void InitSpellCheckerTask()
    {
      try
      {
        var dummy = SpellCheckController.Instance;
      }
      catch (Exception e)
      {
        Logger.Instance.Error(e);
      }
    }

    private void InitExceptionHandling()
    {
      // Three hooks: one for domain-wide exceptions from any thread and two dispatcher-level
      // events for exceptions on the UI thread; each logs as critical with the recipient and
      // subject from the current context.
      AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

      Current.Dispatcher.UnhandledException += Dispatcher_UnhandledException;

      DispatcherUnhandledException += App_DispatcherUnhandledException;
    }

    private void InitControllers()
    {
      // The one Facade built here is shared: the database task processor receives it, and the
      // application controller exposes it to the rest of the UI.
      Facade facade = new Facade();

      _processor = TaskProcessorController.Instance;
      DatabaseTaskProcessor prc = new DatabaseTaskProcessor(facade);
      _processor.AddDefaultProcessor();

      _applicationController = ApplicationController.Instance;

      _applicationController.SetFacade(facade);

      facade.NoteManager.FontSizes = GetFontSizes();
    }
    public FontSizes GetFontSizes()
    {
      string result;
      int fontSize;
      // The baseline font name is discarded; only its size is passed to FontSizes, together with
      // the fixed 96f.
      ApplicationContext.GetBaselineFont(out result, out fontSize);
      return new FontSizes(96f, fontSize);
    }
    private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
      try
      {
        Logger.Instance.Critical(e.Exception,
          ApplicationController.Instance.CurrentContext.ExceptionRecipient,
          ApplicationController.Instance.CurrentContext.ExceptionSubject);
      }
      catch
      {
      }
    }

    private IPCServer _server;

    private bool CheckForSingletone(string[] startArgs)
    {
      // When another instance holds the single-instance check, that instance is asked to show its
      // form and is given these arguments and the working directory, then this instance shuts
      // down; false is returned even if the IPC call failed.
      if (!ApplicationController.CheckApplicationSingletone())
      {
        try
        {
          using (IPCClient _iPCClient = new IPCClient())
          {

            IPCTransferObject _remoteObject =
                _iPCClient.ActivateObject<IPCTransferObject>(IPCServer.IPCTransferObjectLocation);

            _remoteObject.ShowForm();
            _remoteObject.PassParamerters(startArgs, System.Environment.CurrentDirectory);
          }

          Shutdown();
        }
        catch (Exception exc)
        {
          Logger.Instance.Error(exc);
        }

        return false;
      }
      return true;
    }

    private void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
      Logger.Instance.Critical(e.Exception,
          ApplicationController.Instance.CurrentContext.ExceptionRecipient,
          ApplicationController.Instance.CurrentContext.ExceptionSubject);
    }

    private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      try
      {
        // ExceptionObject is typed object, so a value that is not an Exception makes the cast
        // throw; the empty catch absorbs that along with any logging failure.
        Exception tmpEx = (Exception)e.ExceptionObject;

        Logger.Instance.Critical(tmpEx,
          ApplicationController.Instance.CurrentContext.ExceptionRecipient,
          ApplicationController.Instance.CurrentContext.ExceptionSubject);
      }
      catch
      {
      }
    }
      
      private void Application_Exit(object sender, ExitEventArgs e)
      {
          try
          {
              // Teardown order is: hot keys first, then the terminating flag, then the IPC server
              // so no later launch can reach this instance, then the application controller, and
              // last the task processor; disposed fields are set to null.
              ApplicationController.Instance.Facade.HotKeysManager.UnregisterKeys();

              Logger.Instance.Info("Started applicatoin exit");

              GlobalWrapper.SetTerminatingFlag(true);
              if (_server != null && !_server.Disposed)
              {
                  _server.Dispose();
                  _server = null;
              }

              if( _applicationController != null )
              {
                  _applicationController.Dispose();
                  _applicationController = null;
              }

              _processor.Quit();
          }
          catch (Exception ex)
          {
              Logger.Instance.Error(ex);
          }  
      }

      TaskProcessorController _processor = null;
      Evernote.UI.Controllers.ApplicationController _applicationController = null;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Merges the aero normal-color theme dictionary of the assembly that defines Button
            // into the application resources.
            this.Resources.MergedDictionaries.Add( LoadThemeDictionary(typeof(Button), "aero", "normalcolor") );
        }

        public static ResourceDictionary LoadThemeDictionary(Type t, string themeName, string colorScheme)
        {
            Assembly asm = t.Assembly;
            AssemblyName asmName = asm.GetName();

            object[] attrs = asm.GetCustomAttributes(typeof(ThemeInfoAttribute), false);
            // The assembly's ThemeInfo attribute decides where its themes live: None returns null,
            // and ExternalAssembly appends the theme name, e.g. PresentationFramework becomes
            // PresentationFramework.aero; without the attribute, the assembly itself is used.
            if (attrs.Length > 0)
            {
                // Do not load Default theme from dynamic dictionary
                ThemeInfoAttribute theme = ((ThemeInfoAttribute)attrs[0]);
                if (theme.ThemeDictionaryLocation == ResourceDictionaryLocation.None)
                {
                    return null;
                }

                if (theme.ThemeDictionaryLocation == ResourceDictionaryLocation.ExternalAssembly)
                {
                    asmName.Name += "." + themeName;
                }
            }
                        
            // Builds a relative pack URI such as "/<full assembly
            // name>;component/themes/aero.normalcolor.xaml"; FullName carries version, culture and
            // public key token, so exactly that assembly is loaded.
            string s = "/" + asmName.FullName + ";component/themes/" + themeName + "." + colorScheme + ".xaml" ;
            Uri dictUri = new Uri(s, UriKind.Relative);
            return Application.LoadComponent(dictUri) as ResourceDictionary;
        }
    }
}

/*
 * Hands an update package to a script that runs after the application has shut down. The
 * constructor hooks the dispatcher's ShutdownFinished event. Execute quotes the package path, sets
 * SoftwareUpdateController.InstallingUpdates and asks the main form controller to exit. When
 * shutdown finishes, Current_Exit starts a thread whose Start writes a temporary .cmd file and
 * runs it hidden. The script's first line is the package path followed by the property string, and
 * its second is the application's own path with a /del argument naming the script; Dispose removes
 * the event handler.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;
using Evernote.Common.Logging;
using System.Windows;
using System.Reflection;
using Evernote.Common.Constants;
using Evernote.UI.UIControllers;
using Evernote.Common.Utils;

namespace Evernote.UI.UpdaterBlock
{
    public class EvernoteProcessor : IDisposable
    {
        private string _msiPackagePath;
        private string _msiPropertyValues;

        /// <summary>
        /// Produces two lines: the package path and the MSI properties, then the application path.
        /// For example, a.msi with X=1 and C:/app/app.exe gives "a.msi X=1", a line break, then
        /// "C:/app/app.exe".
        /// </summary>
        private readonly string CmdTemplate = "{0} {1}" + Environment.NewLine + "{2}";

        public EvernoteProcessor(string updateFile, string msiProps)
        {
            _msiPackagePath = updateFile;
            _msiPropertyValues = msiProps;

            System.Windows.Application.Current.Dispatcher.ShutdownFinished += Current_Exit;
        }

        public void Execute()
        {
            // Quoting happens here, so Start writes the unquoted path if Execute was never called.
            _msiPackagePath = EscapePath(_msiPackagePath);
            MainFormController mainController = ExistingControllers.Instance.GetController<MainFormController>();
            // Without a main controller, nothing is flagged and no exit is requested.
            if (mainController != null)
            {
                SoftwareUpdateController.InstallingUpdates = true;
                mainController.Invoke(new Action(mainController.Exit));
            }
        }

        /// <summary>
        /// Wraps the path in double quotes only when it contains a space, so cmd.exe sees one
        /// argument; C:\Program Files\x.msi becomes "C:\Program Files\x.msi", and other paths pass
        /// through unchanged.
        /// </summary>
        private string EscapePath(string path)
        {
            if (path.Contains(" "))
            {
                return string.Format("\"{0}\"", path);
            }

            return path;
        }

        private void Current_Exit(object sender, EventArgs e)
        {
            new System.Threading.Thread(Start) { Name = "Updater thread" }.Start();
        }

        private void Start()
        {
            try
            {
                // The code base is a file URI; taking its Path component unescaped turns %20 back
                // into spaces before quoting.
                Uri fi = new Uri(Assembly.GetEntryAssembly().GetName().CodeBase);

                string evernotePath = EscapePath(fi.GetComponents(UriComponents.Path, UriFormat.Unescaped));
                string cmd = string.Format(CmdTemplate, _msiPackagePath, _msiPropertyValues, evernotePath);
                string cmdFile = Path.Combine(Path.GetTempPath(), string.Concat(Guid.NewGuid(), ".cmd"));

                // cmd.exe reads batch files in the OEM code page, so that encoding is tried first;
                // if it cannot be obtained, the error is logged and UTF-8 is kept.
                var enc = Encoding.UTF8;
                try
                {
                    uint oem = WinAPI.GetOEMCP();
                    enc = Encoding.GetEncoding((int)oem);
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(ex);
                }
                // The /del argument lands on the last line, after the application path, and
                // carries the script's own path.
                File.WriteAllText(cmdFile, string.Format("{0} /del:{1}", cmd, cmdFile), enc);
                Logger.Instance.Info(string.Format("EvernoteProcessor: cmd copied to copied to {0}. With contents: {1}", cmdFile, cmd));

                Process process = new Process();

                // The script itself is the file to start, and its console window is suppressed.
                process.StartInfo.FileName = cmdFile;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WorkingDirectory = ApplicationConstants.ApplicationDirectory;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                Logger.Instance.Info(string.Format("EvernoteProcessor: Starting execution"));
                process.Start();
            }
            catch (Exception e)
            {
                // Any failure ends the update with nothing but this log entry.
                Logger.Instance.Error(e);
            }
        }

        public void Dispose()
        {
            try
            {
                // Application.Current can be null this late, so failures here are only logged.
                System.Windows.Application.Current.Dispatcher.ShutdownFinished -= Current_Exit;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

    }
}

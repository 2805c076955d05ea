using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Evernote.Common.Logging;
using Microsoft.Win32;

namespace Evernote.UI.Entities
{
    /// <summary>
    /// Lists the programs the system offers in its "Open with" menu for a file extension such as
    /// ".pdf": the programs the user last chose for it first, then those registered for the
    /// extension, then the programs of its file types. A program marked NoOpenWith, or one without
    /// an open command, is left out, and each command is listed once.
    /// </summary>
    public class OpenWith
    {
        private const string UserChoicesKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\{0}\OpenWithList";
        private const string AppPathsKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\";
        private const string OpenCommandKey = @"shell\open\command";

        private readonly string _extension;

        public OpenWith()
        {
        }

        public OpenWith(string extension)
        {
            _extension = extension;
        }

        public List<OpenWithOption> GetOpenWithOptions()
        {
            return GetOpenWithOptions(_extension);
        }

        public List<OpenWithOption> GetOpenWithOptions(string extension)
        {
            var options = new List<OpenWithOption>();
            if (string.IsNullOrEmpty(extension))
            {
                return options;
            }

            foreach (string application in GetRecentApplications(extension))
            {
                AddApplication(options, application);
            }
            foreach (string application in GetNames(Registry.ClassesRoot, extension + @"\OpenWithList", true))
            {
                AddApplication(options, application);
            }
            foreach (string progId in GetNames(Registry.ClassesRoot, extension + @"\OpenWithProgids", false))
            {
                AddOption(options, null, ReadDefault(Registry.ClassesRoot, progId + @"\" + OpenCommandKey));
            }
            return options;
        }

        /// <summary>
        /// The user's list keeps each program under a letter; MRUList gives the letters, most
        /// recent first.
        /// </summary>
        private static List<string> GetRecentApplications(string extension)
        {
            var applications = new List<string>();
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(string.Format(UserChoicesKey, extension)))
            {
                if (key == null)
                {
                    return applications;
                }
                string order = key.GetValue("MRUList") as string ?? string.Empty;
                foreach (char letter in order)
                {
                    var application = key.GetValue(letter.ToString()) as string;
                    if (!string.IsNullOrEmpty(application))
                    {
                        applications.Add(application);
                    }
                }
            }
            return applications;
        }

        /// <summary>
        /// A program (e.g. "notepad.exe") opens files with the command registered under
        /// Applications, or else from the path registered under App Paths.
        /// </summary>
        private static void AddApplication(List<OpenWithOption> options, string application)
        {
            string name = null;
            string command = null;
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"Applications\" + application))
            {
                if (key != null)
                {
                    if (key.GetValue("NoOpenWith") != null)
                    {
                        return;
                    }
                    name = key.GetValue("FriendlyAppName") as string;
                    command = ReadDefault(key, OpenCommandKey);
                }
            }
            if (string.IsNullOrEmpty(command))
            {
                string path = ReadDefault(Registry.LocalMachine, AppPathsKey + application);
                if (!string.IsNullOrEmpty(path))
                {
                    command = "\"" + path.Trim('"') + "\" \"%1\"";
                }
            }
            AddOption(options, name, command);
        }

        private static void AddOption(List<OpenWithOption> options, string name, string command)
        {
            if (string.IsNullOrEmpty(command)
                || options.Exists(o => string.Equals(o.CommandLine, command, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }
            // "@file,-id" names a string in a module's resources, which only the shell can read.
            if (string.IsNullOrEmpty(name) || name.StartsWith("@"))
            {
                name = GetProgramDescription(GetProgramPath(command));
            }
            options.Add(new OpenWithOption(name, command));
        }

        /// <summary>
        /// The program is the quoted start of the command; unquoted, it runs to ".exe" or else to
        /// the first space.
        /// </summary>
        private static string GetProgramPath(string command)
        {
            command = command.Trim();
            if (command.StartsWith("\""))
            {
                int end = command.IndexOf('"', 1);
                return end > 0 ? command.Substring(1, end - 1) : command.Substring(1);
            }
            int exe = command.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
            if (exe > 0)
            {
                return command.Substring(0, exe + 4);
            }
            int space = command.IndexOf(' ');
            return space > 0 ? command.Substring(0, space) : command;
        }

        /// <summary>
        /// The program's own description, else its file name without extension.
        /// </summary>
        private static string GetProgramDescription(string program)
        {
            try
            {
                if (File.Exists(program))
                {
                    string description = FileVersionInfo.GetVersionInfo(program).FileDescription;
                    if (!string.IsNullOrEmpty(description))
                    {
                        return description.Trim();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
            return Path.GetFileNameWithoutExtension(program);
        }

        private static string ReadDefault(RegistryKey root, string path)
        {
            using (RegistryKey key = root.OpenSubKey(path))
            {
                return key == null ? null : key.GetValue(null) as string;
            }
        }

        private static string[] GetNames(RegistryKey root, string path, bool subKeys)
        {
            using (RegistryKey key = root.OpenSubKey(path))
            {
                if (key == null)
                {
                    return new string[0];
                }
                // The unnamed (default) value is no program.
                return Array.FindAll(subKeys ? key.GetSubKeyNames() : key.GetValueNames(), n => !string.IsNullOrEmpty(n));
            }
        }
    }
}

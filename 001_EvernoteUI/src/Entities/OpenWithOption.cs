namespace Evernote.UI.Entities
{
    /// <summary>
    /// A program that can open a file type. CommandLine is the program's open command as the
    /// system registers it, with "%1" standing for the file.
    /// </summary>
    public class OpenWithOption
    {
        public OpenWithOption(string name, string commandLine)
        {
            Name = name;
            CommandLine = commandLine;
        }

        public string Name { get; private set; }

        public string CommandLine { get; private set; }
    }
}

using System;
using Evernote.Common.Exceptions;

namespace Evernote.Common.Utils
{
    /// <summary>
    /// A database could not be opened; Opener is what asked for it (a window when the user did), so
    /// the error message can be shown over it.
    /// </summary>
    public class DatabaseOpenException : EvernoteException
    {
        public DatabaseOpenException(string message, object opener, Exception innerException)
            : base(message, innerException)
        {
            Opener = opener;
        }

        public object Opener { get; private set; }
    }
}

using System;
using System.Runtime.Serialization;

namespace Evernote.Common.Exceptions
{
    [Serializable]
    public class EvernoteException : Exception
    {
        public EvernoteException() { }
        public EvernoteException(string message) : base(message) { }
        public EvernoteException(string message, Exception innerException) : base(message, innerException) { }
        protected EvernoteException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}

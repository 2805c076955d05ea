/*
 * Defines the exception types used by the core, all rooted at EvernoteBaseException, which itself
 * derives from EvernoteException. Most subtypes add only the usual message and inner-exception
 * constructors. ExportImportException also carries a native ErrorCodes value, and only
 * EvernoteBaseException and SyncException offer the serialization constructor.
 */
using System;
using System.Runtime.Serialization;
using Evernote.Common;
using Evernote.Common.Exceptions;
using Evernote.Core.NativeObjects;

namespace Evernote.Core.Exceptions
{
    public class EvernoteBaseException : EvernoteException
    {
        public EvernoteBaseException() { }
        public EvernoteBaseException(string message) : base(message) { }
        public EvernoteBaseException(string message, Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Rebuilds the exception from SerializationInfo during deserialization.
        /// </summary>
        protected EvernoteBaseException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    public class AuthenticationException : EvernoteBaseException
    {
        public AuthenticationException() { }
        public AuthenticationException(string message) : base(message) { }
        public AuthenticationException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class ENMLConvertorException : EvernoteBaseException
    {
        public ENMLConvertorException() { }
        public ENMLConvertorException(string message) : base(message) { }
        public ENMLConvertorException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class ExportImportException : EvernoteBaseException
    {
        /// <summary>
        /// Taken from the constructor's errorCode argument; the parameterless constructor sets it
        /// to Ok.
        /// </summary>
        public ErrorCodes ErrorCode { get; set; }

        public ExportImportException()
        {
            ErrorCode = ErrorCodes.Ok;
        }

        public ExportImportException(string message, ErrorCodes errorCode) : base(message)
        {
            ErrorCode = errorCode;
        }

        public ExportImportException(string message, ErrorCodes errorCode, Exception innerException) : base(message, innerException) 
        {
            ErrorCode = errorCode;
        }
    }

    public class SyncException : EvernoteBaseException
    {
        public SyncException() { }
        public SyncException(string message) : base(message) { }
        public SyncException(string message, Exception innerException) : base(message, innerException) { }
        protected SyncException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}

/*
 * Turns native ENError results into managed exceptions and lets callers throw them in one call.
 * GetException picks the exception type from the error code and builds its text from the error's
 * description plus an optional caller message. It returns null for Ok, for Exception5 and for an
 * export whose text carries the cancel marker. Every ThrowException overload ends in the (error,
 * message, checkThreadCall) one, which throws only when GetException returns an exception, so
 * those results pass silently.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Evernote.Core.NativeObjects;

namespace Evernote.Core.Exceptions
{
    public static class ExceptionManager
    {
        public static Thread DBOpener { get; set; }
        public static event Action OnWrongThreadCall;
        public static Exception GetException(ENError error)
        {
            return GetException(error, null);
        }

        public static Exception GetException(ENError error, string message)
        {
            string description = error.GetDescription();
            // A null description becomes empty, and the message is appended after a newline only
            // when non-empty. Example: description "Disk full" and message "note 5" give "Disk
            // full\r\nnote 5" on Windows; with a null message the text stays "Disk full".
            string descrWithMessage = (description ?? "") + (string.IsNullOrEmpty(message) ? null : Environment.NewLine + message);

            switch (error.ErrorCode)
            {
                case ErrorCodes.Ok:
                    return null;
                case ErrorCodes.Unknown:
                    return new EvernoteBaseException(descrWithMessage);
                case ErrorCodes.SyncError:
                    // Sync errors carry only the description; any caller message is dropped.
                    return new SyncException(description);
                case ErrorCodes.ExportImportError:
                case ErrorCodes.ImportLimitReached:
                case ErrorCodes.ExportCantWriteStream:
                    // Export cancellation is recognised by a marker in the text rather than by a
                    // separate code, and the null result keeps ThrowException from treating a
                    // cancel as an error.
                    return descrWithMessage.Contains("EXPORT_CANCELLED")
                        ? (Exception) null
                        : new ExportImportException(descrWithMessage, error.ErrorCode);
                case ErrorCodes.Convertor:
                    return new ENMLConvertorException(descrWithMessage);
                case ErrorCodes.Authentication:
                    return new AuthenticationException(descrWithMessage);
                case ErrorCodes.Exception5:
                    return null;
                default:
                    // Codes not listed above still produce an exception, of the base type with the
                    // combined text.
                    return new EvernoteBaseException(descrWithMessage);
            }
        }

        public static void ThrowException(ENError error, bool checkThreadCall)
        {
            ThrowException(error, null, checkThreadCall);
        }

        public static void ThrowException(ENError error, string message, bool checkThreadCall)
        {
            var exception = GetException(error, message);

            // GetException returns null for success-like codes, so the method simply returns in
            // that case.
            if (exception != null)
            {
                throw exception;
            }
        }

        public static void ThrowException(ENError error, string message)
        {
            ThrowException(error, message, true);
        }

        private static void CheckThread()
        {
            if (DBOpener != null && !ReferenceEquals(DBOpener, Thread.CurrentThread))
            {
                var callerStackframe = new StackFrame(4);
                var calledMethod = callerStackframe.GetMethod().Name;

                if (OnWrongThreadCall != null)
                {
                    OnWrongThreadCall();
                }
            }
        }

        public static void ThrowException(ENError error)
        {
            ThrowException(error, null);
        }

    }
}

/*
 * Thrown by TagManager.UpdateTag when a tag's new parent would form a cycle.
 */
using Evernote.Common.Exceptions;

namespace Evernote.Core.Managers
{
    public class TagCircularReferenceException : EvernoteException
    {
        public TagCircularReferenceException(): base()
        {
        }
    }
}

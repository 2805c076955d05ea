/*
 * CancelEventArgs plus a settable Tag carrying any extra object.
 */
using System.ComponentModel;

namespace Evernote.UI.UIControllers
{
    public class CustomCancelEventArgs : CancelEventArgs
    {
        public object Tag { get; set; }
    }
    
}

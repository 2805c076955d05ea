using System;
using System.Runtime.InteropServices.ComTypes;

namespace Evernote.UI.UIControllers
{
    /// <summary>
    /// Delegate to handle notifications from when dragging left the drop area so the
    /// editor can undo any temporary changes.
    /// </summary>
    /// <param name="dataObject">The dropped command.</param>
    public delegate void OnDNDLeave(IDataObject dataObject);
}

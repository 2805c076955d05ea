using System.Runtime.InteropServices.ComTypes;

namespace Evernote.UI.UIControllers
{
    /// <summary>
    /// Processes movement of dropped data over the browser application.
    /// </summary>
    /// <param name="dataObject">The data being dropped.</param>
    /// <param name="cursorPositionX">THe x location of the cursor.</param>
    /// <param name="cursorPositionY">The y location of the cursor.</param>
    public delegate void OnDNDEnterOrOver(IDataObject dataObject, int cursorPositionX, int cursorPositionY);
}

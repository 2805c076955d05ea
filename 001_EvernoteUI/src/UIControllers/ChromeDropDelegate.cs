using System.Linq;
using Evernote.UI.Entities;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Evernote.UI.UIControllers
{
	/// <summary>
    /// Handles data drop received by chrome representation of the WebBrowser control.
    /// </summary>
    /// <param name="ptr">Adapter created for data received from DXP.</param>
	/// <param name="dataObject">IDataObject representation of the dropped object.</param>
	/// <param name="html">Text replacement for data to be inserted into the browser.  The text can be HTML or plain text.</param>
    public delegate void ChromeDropDelegate(WebDropDataAdapter ptr, IDataObject dataObject, [MarshalAs(UnmanagedType.LPWStr)]out string html);
}

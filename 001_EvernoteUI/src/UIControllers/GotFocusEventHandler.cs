/*
 * Focus callback whose bool is marshaled as a single byte across interop.
 */
namespace Evernote.UI.UIControllers
{
    public delegate void GotFocusEventHandler([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)] bool focused);
}

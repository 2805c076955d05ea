/*
 * Loads a named resource, returning its bytes and a count through out parameters.
 */
using System.Runtime.InteropServices;

namespace Evernote.UI.UIControllers
{
    public delegate void ResourceLoaderDelegate(out byte[] arr, out int count, [MarshalAs(UnmanagedType.LPWStr)] string resourceName);
}

/*
 * Wraps a native external-editor manager, built from an ENBase and an ExtEditorMgrCallback, that
 * opens and activates note resources identified by a resource uid and an index. The query methods
 * return native booleans, and HasResource also reads a native string through the private ToString
 * helper. The static GetResourceFileData needs no instance and turns a native buffer into a byte
 * array, giving an empty array on failure.
 */
using System;
using System.Runtime.InteropServices;
using Evernote.Common.Logging;
using Evernote.Common.Utils;
using Evernote.Core.Base;

namespace Evernote.Core.NativeObjects
{
	public class ExtEditorMgrWrapper : NativeObject
	{
		[DllImport("Evernote.NativeCore.dll")]
		private static extern IntPtr ExtEditorMgr_CreateInstance(IntPtr enBase, IntPtr callback);

		[Destructor]
		[DllImport("Evernote.NativeCore.dll")]
		private static extern void ExtEditorMgr_DeleteInstance(IntPtr instance);

		/// <summary>
		/// SetLastError lets a caller read the native error code with Marshal.GetLastWin32Error
		/// right after a false result; I1 marshals each bool here as a single byte rather than a
		/// four-byte BOOL.
		/// </summary>
		[DllImport("Evernote.NativeCore.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool ExtEditorMgr_OpenResource(IntPtr instance, int uidResource, int resourceIndex,[MarshalAs(UnmanagedType.LPWStr)] string openWithFormat);

		[DllImport("Evernote.NativeCore.dll")]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool ExtEditorMgr_HasOpenAttachments(IntPtr instance);

		[DllImport("Evernote.NativeCore.dll")]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool ExtEditorMgr_HasResource(IntPtr instance, int uidResource, int resourceIndex, out IntPtr pszOpenWith);

		[DllImport("Evernote.NativeCore.dll")]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool ExtEditorMgr_ActivateResourceEditor(IntPtr instance, int uidResource, int resourceIndex);

		[DllImport("Evernote.NativeCore.dll")]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool ExtEditorMgr_GetResourceFileData([MarshalAs(UnmanagedType.LPWStr)] string fileName, ref IntPtr fileData, ref int fileSize);

        public ExtEditorMgrWrapper(ENBase enBase, ExtEditorMgrCallback callback)
        {
			_nativeInstance = ExtEditorMgr_CreateInstance(enBase, callback);
        }

        public bool OpenResource(int uidResource, int resourceIndex)
        {
			// Passing null for openWithFormat sends a null string pointer to native code.
			return ExtEditorMgr_OpenResource(this, uidResource, resourceIndex, null);
        }

		public bool OpenResource(int uidResource, int resourceIndex, string openWithFormat)
		{
			return ExtEditorMgr_OpenResource(this, uidResource, resourceIndex, openWithFormat);
		}

		public bool HasOpenAttachments()
		{
			return ExtEditorMgr_HasOpenAttachments(this);
		}
			
		public bool HasResource(int uidResource, int resourceIndex, out string openWith)
		{
			// The out parameter is set first so that it holds an empty string whenever false is
			// returned.
			openWith = "";
			IntPtr pszOpenWith;
			if (!ExtEditorMgr_HasResource(this, uidResource, resourceIndex, out pszOpenWith))
				return false;

			// The helper yields an empty string if the conversion throws, so true can come back
			// with an empty openWith.
			openWith = ToString(pszOpenWith);
			return true;
		}

		public bool ActivateResourceEditor(int uidResource, int resourceIndex)
		{
			return ExtEditorMgr_ActivateResourceEditor(this, uidResource, resourceIndex);
		}

		public static byte[] GetResourceFileData(string fileName)
		{
			// An empty array comes back both when the native call returns false and when anything
			// inside the try throws, since fileData is only replaced after the array is built.
			var fileData = new byte[0];

			try
			{
				checked
				{
					var returnValue = new byte[0];
					var pData = (IntPtr) 0;
					var size = 0;

					// pData and size are used to build the managed array only when the native call
					// reports success.
					if (ExtEditorMgr_GetResourceFileData(fileName, ref pData, ref size))
						ArrayUtils.CreateArray(pData, size, out returnValue, true);

					fileData = returnValue;

					return returnValue;
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}

			return fileData;
		}

		/// <summary>
		/// Converts a native string pointer with ToStringUniFromBstr, logging any exception and
		/// returning an empty string instead, so a conversion failure never reaches callers.
		/// </summary>
		private static string ToString(IntPtr psz)
		{
			string result;

			try
			{
				result = Extensions.ToStringUniFromBstr(psz);
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
				result = "";
			}

			return result;
		}
	}
}

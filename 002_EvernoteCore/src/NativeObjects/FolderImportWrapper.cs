/*
 * Wraps a native folder-import manager built from an ENBase and a FolderImportCallback. Its
 * configuration travels as an XML string: LoadConfig reads it from native code and SaveConfig
 * sends it back. Both report a false native result without throwing. The static LoadFile reads a
 * file's bytes through native code without needing an instance.
 */
using System;
using System.Runtime.InteropServices;
using Evernote.Common.Utils;
using Evernote.Core.Base;
using Evernote.Core.Exceptions;

namespace Evernote.Core.NativeObjects
{
	public class FolderImportWrapper : NativeObject
	{
		[DllImport("Evernote.NativeCore.dll")]
		private static extern IntPtr FolderImportMgr_CreateInstance(IntPtr enBase, IntPtr callback);

		[Destructor]
		[DllImport("Evernote.NativeCore.dll")]
		private static extern void FolderImportMgr_DeleteInstance(IntPtr instance);

		[DllImport("Evernote.NativeCore.dll")]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool FolderImportMgr_LoadConfig(IntPtr instance, out IntPtr pXml);

		[DllImport("Evernote.NativeCore.dll")]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool FolderImportMgr_SaveConfig(IntPtr instance,
			[MarshalAs(UnmanagedType.LPWStr)]string xml);

		[DllImport("Evernote.NativeCore.dll")]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool FolderImportMgr_LoadFile([MarshalAs(UnmanagedType.LPWStr)]string fileName, ref IntPtr fileData, ref int fileSize);
		public FolderImportWrapper(ENBase enBase, FolderImportCallback callback)
        {
			_nativeInstance = FolderImportMgr_CreateInstance(enBase, callback);
        }
		/// <summary>
		/// Load the configuration xml to process.
		/// </summary>
		public string LoadConfig()
		{
			IntPtr pXml;
			string xml = "";

			// pXml is read only when the native call succeeds; otherwise an empty string is
			// returned. The conversion is not guarded here, so an exception from it reaches the
			// caller.
			if (FolderImportMgr_LoadConfig(this, out pXml))
			{
				xml = pXml.ToStringUniFromBstr();
			}

			return xml;
		}

		/// <summary>
		/// Save the xml config file to disk.
		/// </summary>
		public bool SaveConfig(string xml)
		{
			return FolderImportMgr_SaveConfig(this, xml);
		}

		public static byte[] LoadFile(string fileName)
		{
			byte[] fileData = new byte[0];

			IntPtr pData = (IntPtr)0;
			int size = 0;

			// An empty array is returned when the native call fails; unlike GetResourceFileData,
			// no exception is caught here.
			if (FolderImportMgr_LoadFile(fileName, ref pData, ref size))
			{
				ArrayUtils.CreateArray(pData, size, out fileData, true);
			}

			return fileData;
		}
	}
}

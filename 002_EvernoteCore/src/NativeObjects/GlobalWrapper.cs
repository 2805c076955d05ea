/*
 * Exposes native global state and services through static methods. These cover main window and
 * shutdown flags, task execution, path and text queries, HTML package images, resource loading,
 * crash-report details and native logging. Every member is static, so no instance of this class is
 * used. Text results come back as native string pointers and pass through the private ToString
 * helper, which turns a failed conversion into an empty string. Only GetLogPath and GetLogFile
 * also guard the native call itself.
 */
using System;
using System.Runtime.InteropServices;
using Evernote.Common.Utils;
using Evernote.Core.Base;
using Evernote.Common.Logging;

namespace Evernote.Core.NativeObjects
{
	public class GlobalWrapper : NativeObject
	{
		/// <summary>
		/// Each bool return uses I1, marshalling a one-byte native bool rather than the default
		/// four-byte BOOL.
		/// </summary>
		[DllImport("Evernote.NativeCore.dll")]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool Global_SetMainFrameWindow(IntPtr hwnd);

		[DllImport("Evernote.NativeCore.dll")]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool Global_SetTerminatingFlag([MarshalAs(UnmanagedType.I1)] bool bTerminating);

		[DllImport("Evernote.NativeCore.dll")]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool Global_SetClosingBaseFlag([MarshalAs(UnmanagedType.I1)] bool bClosingBase);

		/// <summary>
		/// pdpc is an opaque native pointer and is passed through unchanged together with the
		/// priority.
		/// </summary>
		[DllImport("Evernote.NativeCore.dll")]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool Global_ExecuteTask(IntPtr pdpc, int taskPrioirty);

		[DllImport("Evernote.NativeCore.dll")]
		private static extern void Global_GetRegistryPath(out IntPtr pszPath);

		[DllImport("Evernote.NativeCore.dll")]
		private static extern void Global_GetEvernotePath(out IntPtr pszPath);

		[DllImport("Evernote.NativeCore.dll")]
		private static extern void Global_GetDatabasePath(out IntPtr pszPath);

		[DllImport("Evernote.NativeCore.dll")]
		private static extern void Global_GetLogPath(out IntPtr pszPath);

		[DllImport("Evernote.NativeCore.dll")]
		private static extern void Global_GetLogFile(out IntPtr pszFile);

		[DllImport("Evernote.NativeCore.dll")]
		private static extern void Global_GetEvernote31Path(out IntPtr pszPath);

		[DllImport("Evernote.NativeCore.dll")]
		private static extern void Global_GetEvernote31DatabasePath(out IntPtr pszPath);

		[DllImport("Evernote.NativeCore.dll")]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool Global_GetHtmlPackageImage([MarshalAs(UnmanagedType.LPWStr)] string url,
			ref IntPtr imageData, ref int imageSize);

		[DllImport("Evernote.NativeCore.dll")]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool Global_HasHtmlPackageImage([MarshalAs(UnmanagedType.LPWStr)] string url);

		[DllImport("Evernote.NativeCore.dll")]
		private static extern void Global_FlushHtmlPackage();

		[DllImport("Evernote.NativeCore.dll")]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool Global_LoadResources([MarshalAs(UnmanagedType.LPWStr)] string xml);

		[DllImport("Evernote.NativeCore.dll")]
		private static extern void Global_GetSyncLogText(out IntPtr pszText);

		[DllImport("Evernote.NativeCore.dll")]
		private static extern void Global_SetCrashReportInfo(int code, 
			[MarshalAs(UnmanagedType.LPWStr)] string str);

		[DllImport("Evernote.NativeCore.dll")]
		private static extern void Global_GetDisplayDeviceName(out IntPtr pszName);

		[DllImport("Evernote.NativeCore.dll")]
		private static extern void Global_GetReferralSignature(out IntPtr pszSignature);

		[DllImport("Evernote.NativeCore.dll")]
		private static extern void Global_LogStr([MarshalAs(UnmanagedType.LPWStr)] string str);

		/// <summary>
		/// Each member's number is the int that Global_SetCrashReportInfo receives, so changing a
		/// value changes the code that is sent; 4 and 7 to 9 are not used.
		/// </summary>
		public enum CrashReportInfoCode
		{
			genericCode = 0,
			displayDeviceInfo = 1,
			commandLineInfo = 2,
			openDatabaseInfo = 3,
			clippedPageSourceUrl = 5,
			airRecoResourceInfo = 6,
			attachCustomLogFile = 10
		}

		public static bool SetMainFrameWindow(IntPtr hwnd)
		{
			return Global_SetMainFrameWindow(hwnd);
		}

		public static bool SetTerminatingFlag(bool terminating)
		{
			return Global_SetTerminatingFlag(terminating);
		}

		public static bool SetClosingBaseFlag(bool closingBase)
		{
			return Global_SetClosingBaseFlag(closingBase);
		}

		public static bool ExecuteTask(IntPtr pdpc, int taskPrioirty)
		{
			return Global_ExecuteTask(pdpc, taskPrioirty);
		}

		public static string GetRegistryPath()
		{
			IntPtr psz;
			// The native call fills psz and ToString converts it. A failed conversion yields an
			// empty string, but an exception from the native call itself reaches the caller.
			Global_GetRegistryPath(out psz);

			return ToString(psz);
		}

		public static string GetEvernotePath()
		{
			IntPtr psz;
			Global_GetEvernotePath(out psz);

			return ToString(psz);
		}

		public static string GetDatabasePath()
		{
			IntPtr psz;
			Global_GetDatabasePath(out psz);

			return ToString(psz);
		}

		public static string GetLogPath()
		{
			// Unlike the other path getters, the native call sits inside the try, so even a
			// failure to call into the library, such as a missing DLL, is logged and returns an
			// empty string.
			try
			{
				IntPtr psz;
				Global_GetLogPath(out psz);

				return ToString(psz);
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
				return "";
			}
		}

		public static string GetLogFile()
		{
			try
			{
				IntPtr psz;
				Global_GetLogFile(out psz);

				return ToString(psz);
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
				return "";
			}
		}

		public static string GetEvernote31Path()
		{
			IntPtr psz;
			Global_GetEvernote31Path(out psz);

			return ToString(psz);
		}

		public static string GetEvernote31DatabasePath()
		{
			IntPtr psz;
			Global_GetEvernote31DatabasePath(out psz);

			return ToString(psz);
		}

		public static byte[] GetHtmlPackageImage(string url)
		{
			var retValue = new byte[0];

			IntPtr pData = (IntPtr)0;
			int size = 0;

			// An empty array is returned when the native lookup fails; the bytes are built from
			// the native pointer and size only on success.
			if (Global_GetHtmlPackageImage(url, ref pData, ref size))
			{
				ArrayUtils.CreateArray(pData, size, out retValue, true);
			}

			return retValue;
		}

		public static bool HasHtmlPackageImage(string url)
		{
			return Global_HasHtmlPackageImage(url);
		}

		public static void FlushHtmlPackage()
		{
			Global_FlushHtmlPackage();
		}

		/// <summary>
		/// Loads the native resources via xml string.
		/// </summary>
		/// <param name="xml">The XML.</param>
		public static bool LoadNativeResources(string xml)
		{
			// The XML is passed as a wide string, and the native success flag is returned
			// unchanged.
			return Global_LoadResources(xml);
		}

		public static string GetSyncLogText()
		{
			IntPtr psz;
			Global_GetSyncLogText(out psz);

			return ToString(psz);
		}

		public static string GetDisplayDeviceName()
		{
			IntPtr psz;
			Global_GetDisplayDeviceName(out psz);

			return ToString(psz);
		}

		public static string GetReferralSignature()
		{
			IntPtr psz;
			Global_GetReferralSignature(out psz);

			return ToString(psz);
		}

		public static void LogStr(string str)
		{
			Global_LogStr(str);
		}

		public static string GetCurrentLogFilePath()
		{
			// This gives the same result as GetLogFile, including an empty string on any failure.
			return GetLogFile();
		}

		public static void SetCrashReportInfo(CrashReportInfoCode code, string info)
		{
			// The enum is cast to its int value, which is the code that native code receives.
			Global_SetCrashReportInfo((int)code, info);
		}

		/// <summary>
		/// Converts with ToStringUniFromBstr; on an exception it logs and returns an empty string.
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

/*
 * Shows the Win32 save-file dialog through GetSaveFileName, with a hook procedure that adds a
 * WinForms checkbox under the file controls. ShowDialog fills OPENFILENAME from Filter, FileName
 * and DefaultExt, records the owner's screen, and blocks until the dialog closes. While the dialog
 * is open, HookProc handles WM_INITDIALOG by centering the dialog on that screen, making it taller
 * and parenting the checkbox into it. On WM_DESTROY it disposes the checkbox. Clicks on the
 * checkbox are forwarded through CustomCheckBoxClick, and Checked reads or sets its state.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using WF = System.Windows.Forms;

namespace Evernote.UI.Dialogs
{
	public class SaveFileDialogWithCheckBox
	{
		private struct RECT
		{
			public int Left;

			public int Top;

			public int Right;

			public int Bottom;
		}

		private struct POINT
		{
			public int X;

			public int Y;
		}

		private delegate int OFNHookProcDelegate(int hdlg, int msg, int wParam, int lParam);

		/// <summary>
		/// Managed mirror of the Win32 OPENFILENAME structure. Because it is marshaled sequentially
		/// and lStructSize comes from its marshaled size, the field order must stay as it is.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		private struct OPENFILENAME
		{
			public int lStructSize;

			public IntPtr hwndOwner;

			public IntPtr hInstance;

			[MarshalAs(UnmanagedType.LPTStr)]
			public string lpstrFilter;

			[MarshalAs(UnmanagedType.LPTStr)]
			public string lpstrCustomFilter;

			public int nMaxCustFilter;

			public int nFilterIndex;

			[MarshalAs(UnmanagedType.LPTStr)]
			public string lpstrFile;

			public int nMaxFile;

			[MarshalAs(UnmanagedType.LPTStr)]
			public string lpstrFileTitle;

			public int nMaxFileTitle;

			[MarshalAs(UnmanagedType.LPTStr)]
			public string lpstrInitialDir;

			[MarshalAs(UnmanagedType.LPTStr)]
			public string lpstrTitle;

			public int Flags;

			public short nFileOffset;

			public short nFileExtension;

			[MarshalAs(UnmanagedType.LPTStr)]
			public string lpstrDefExt;

			/// <summary>
			/// The last three fields make up the 12 bytes that are removed from lStructSize on
			/// non-NT platforms.
			/// </summary>
			public IntPtr lCustData;

			public OFNHookProcDelegate lpfnHook;

			[MarshalAs(UnmanagedType.LPTStr)]
			public string lpTemplateName;

			public IntPtr pvReserved;

			public int dwReserved;

			public int FlagsEx;
		}

		private const int OFN_ENABLEHOOK = 32;

		private const int OFN_ENABLESIZING = 8388608;

		private const int OFN_EXPLORER = 524288;

		private const int OFN_HIDEREADONLY = 4;

		private const int OFN_NOTESTFILECREATE = 65536;

		private const int OFN_OVERWRITEPROMPT = 2;

		private const int OFN_PATHMUSTEXIST = 2048;

		private const int WM_INITDIALOG = 272;

		private const int WM_DESTROY = 2;

		/// <summary>
		/// Created by HookProc on WM_INITDIALOG and disposed on WM_DESTROY, so it stays null until
		/// a dialog has first been initialized.
		/// </summary>
		private System.Windows.Forms.CheckBox _customCheckBox;

		/// <summary>
		/// Screen that holds the owner window, used to center the dialog; it stays null if the
		/// owner has no handle and no earlier call set it.
		/// </summary>
		private Screen _ActiveScreen;

		[DllImport("Comdlg32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern bool GetSaveFileName(ref OPENFILENAME lpofn);

		[DllImport("Comdlg32.dll")]
		private static extern int CommDlgExtendedError();

		[DllImport("user32.dll", EntryPoint = "SetWindowPos")]
		private static extern bool SetWindowPos(int hWnd, int hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

		[DllImport("user32.dll", EntryPoint = "GetWindowRect")]
		private static extern bool GetWindowRect(int hWnd, ref RECT lpRect);

		[DllImport("user32.dll", EntryPoint = "GetParent")]
		private static extern int GetParent(int hWnd);

		[DllImport("user32.dll", EntryPoint = "SetParent")]
		internal static extern IntPtr SetParent(int hWndChild, int hWndNewParent);

		[DllImport("user32.dll")]
		public static extern int GetDlgCtrlID(IntPtr hWndCtl);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern int GetDlgItem(int hDlg, int nIDDlgItem);

		[DllImport("user32.dll")]
		private static extern bool ScreenToClient(int hWnd, ref POINT lpPoint);

		public event EventHandler CustomCheckBoxClick;

		/// <summary>
		/// Reads or writes the checkbox the hook creates, so it needs a dialog to have been shown
		/// first.
		/// </summary>
		public bool Checked
		{
			get
			{
				return this._customCheckBox.Checked;
			}
			set
			{
				this._customCheckBox.Checked = value;
			}
		}

		public string CustomCheckBoxText
		{
			get;
			set;
		}

		public string DefaultExt
		{
			get;
			set;
		}

		public string Filter
		{
			get;
			set;
		}

		public string FileName
		{
			get;
			set;
		}

		private int HookProc(int hdlg, int msg, int wParam, int lParam)
		{
			switch (msg)
			{
			case WM_DESTROY:
				if (this._customCheckBox != null)
				{
					this._customCheckBox.Click -= new EventHandler(this._customCheckBox_Click);
					this._customCheckBox.Dispose();
				}
				break;
			case WM_INITDIALOG:
			{
				System.Drawing.Rectangle bounds = default(System.Drawing.Rectangle);
				if (this._ActiveScreen != null)
				{
					bounds = this._ActiveScreen.Bounds;
				}
				RECT windowRect = default(RECT);
				// With OFN_EXPLORER the hook gets a child dialog, so its parent is the window that
				// is moved, enlarged and given the checkbox.
				int parent = SaveFileDialogWithCheckBox.GetParent(hdlg);
				SaveFileDialogWithCheckBox.GetWindowRect(parent, ref windowRect);
				// Centers on the screen bounds. For bounds 0..1920 by 0..1080 and a 600 by 400
				// window, left is (1920 + 0 - 600) / 2 = 660 and top is (1080 + 0 - 400) / 2 =
				// 340.
				int left = (bounds.Right + bounds.Left - (windowRect.Right - windowRect.Left)) / 2;
				int top = (bounds.Bottom + bounds.Top - (windowRect.Bottom - windowRect.Top)) / 2;
				// The width stays the same and the height grows by 32 pixels to make room for the
				// checkbox.
				SaveFileDialogWithCheckBox.SetWindowPos(parent, 0, left, top, windowRect.Right - windowRect.Left, windowRect.Bottom - windowRect.Top + 32, 0u);
				int item = SaveFileDialogWithCheckBox.GetDlgItem(parent, 1136);
				RECT itemRect = default(RECT);
				SaveFileDialogWithCheckBox.GetWindowRect(item, ref itemRect);
				// The item's screen corners are converted to the parent's client coordinates, and
				// the checkbox is placed 8 pixels below the bottom-left corner.
				POINT bottomLeft = default(POINT);
				bottomLeft.X = itemRect.Left;
				bottomLeft.Y = itemRect.Bottom;
				SaveFileDialogWithCheckBox.ScreenToClient(parent, ref bottomLeft);
				POINT topRight = default(POINT);
				topRight.X = itemRect.Right;
				topRight.Y = itemRect.Top;
				SaveFileDialogWithCheckBox.ScreenToClient(parent, ref topRight);
				this._customCheckBox = new WF.CheckBox();
				this._customCheckBox.Size = new System.Drawing.Size(350, 25);
				this._customCheckBox.Text = this.CustomCheckBoxText;
				this._customCheckBox.Location = new System.Drawing.Point(bottomLeft.X, bottomLeft.Y + 8);
				this._customCheckBox.Click += new EventHandler(this._customCheckBox_Click);
				SaveFileDialogWithCheckBox.SetParent(this._customCheckBox.Handle.ToInt32(), parent);
				break;
			}
			}
			// Returning zero leaves every message, including these two, to the dialog's default
			// processing.
			return 0;
		}

		private void _customCheckBox_Click(object sender, EventArgs e)
		{
			if (this.CustomCheckBoxClick != null)
			{
				this.CustomCheckBoxClick.Invoke(sender, e);
			}
		}

		public WF.DialogResult ShowDialog(Window owner)
		{
			OPENFILENAME lpofn = default(OPENFILENAME);
			lpofn.lStructSize = Marshal.SizeOf(lpofn);
			if (string.IsNullOrEmpty(this.Filter))
			{
				this.Filter = string.Empty;
			}
			// Pipes become null separators and one more null is appended. So "Text|*.txt" becomes
			// the null-separated pair list of the Win32 filter format, which ends in a double null
			// once marshaling adds its terminator.
			lpofn.lpstrFilter = this.Filter.Replace('|', '\0') + '\0';
			// Trailing spaces give the buffer room for the path the user picks, and nMaxFile is
			// set to the padded length.
			lpofn.lpstrFile = this.FileName + new string(' ', 512);
			lpofn.nMaxFile = lpofn.lpstrFile.Length;
			lpofn.lpstrFileTitle = Path.GetFileName(this.FileName) + new string(' ', 512);
			lpofn.nMaxFileTitle = lpofn.lpstrFileTitle.Length;
			lpofn.lpstrDefExt = this.DefaultExt;
			IntPtr handle = new WindowInteropHelper(owner).Handle;
			if (handle != IntPtr.Zero)
			{
				lpofn.hwndOwner = handle;
				this._ActiveScreen = Screen.FromHandle(handle);
			}
			lpofn.Flags = (OFN_OVERWRITEPROMPT | OFN_HIDEREADONLY | OFN_ENABLEHOOK | OFN_PATHMUSTEXIST | OFN_NOTESTFILECREATE | OFN_EXPLORER | OFN_ENABLESIZING);
			lpofn.lpfnHook = new OFNHookProcDelegate(this.HookProc);
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
			{
				lpofn.lStructSize -= 12;
			}
			// A false return means either a cancel, where CommDlgExtendedError returns zero and
			// Cancel is returned, or a failure, whose error code goes into the thrown exception.
			if (!SaveFileDialogWithCheckBox.GetSaveFileName(ref lpofn))
			{
				int num = SaveFileDialogWithCheckBox.CommDlgExtendedError();
				if (num != 0)
				{
					throw new ApplicationException("Couldn't show file open dialog - " + num);
				}
				return System.Windows.Forms.DialogResult.Cancel;
			}
			else
			{
				this.FileName = lpofn.lpstrFile;
				return System.Windows.Forms.DialogResult.OK;
			}
		}
	}
}

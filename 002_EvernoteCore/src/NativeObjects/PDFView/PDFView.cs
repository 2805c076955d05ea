/*
 * Brings the fpdfview.dll PDF renderer into managed code in three layers. PDFViewWrapper declares
 * the stdcall exports and enums for error codes and rendering flags. PDFView is a lazily created
 * singleton: its constructor initializes and unlocks the library, its finalizer destroys it, and
 * it maps error codes to messages. PDFDocument holds one document at a time, loaded from a path or
 * a byte array, and owns the handle plus any unmanaged copy of the bytes. Page handles from
 * FPDF_LoadPage are left to the caller.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Evernote.Common.Logging;
using Evernote.Common.Constants;

namespace Evernote.Core.NativeObjects.PDFView
{
    /// <summary>
    /// wrapper for fpdfview.dll
    /// </summary>
    public class PDFViewWrapper
    {
        #region Nested types

        /// <summary>
        /// These values match the integers returned by FPDF_GetLastError, and GetErrorCodeString
        /// casts to this enum to choose a message.
        /// </summary>
        public enum ErrorCode
        {
            FPDF_ERR_SUCCESS=0, /* No error. */
            FPDF_ERR_UNKNOWN=1, /* Unknown error. */
            FPDF_ERR_FILE=2, /* File not found or could not be opened. */
            FPDF_ERR_FORMAT=3, /* File not in PDF format or corrupted. */
            FPDF_ERR_PASSWORD=4, /* Password required or incorrect password. */
            FPDF_ERR_SECURITY=5, /* Unsupported security scheme. */
            FPDF_ERR_PAGE=6, /* Page not found or content error. */
        }

        /// <summary>
        /// Each value is a separate bit, so several are combined with | and cast to int for the
        /// flags argument of the render calls.
        /// </summary>
        public enum PageRenderingFlag
        {
	        FPDF_ANNOT		    = 0x01,		/* Set if annotations are to be rendered */
	        FPDF_LCD_TEXT		= 0x02,		/* Set if using text rendering optimized for LCD display*/
	        FPDF_NO_GDIPLUS     = 0x04,     /* Set to disable Windows GDI+ graphics */
	        FPDF_DEBUG_INFO     = 0x80,     /* Set for debug info */
	        FPDF_NO_CATCH		= 0x100,	/* Set to disable exception handling */
        };

        #endregion

        #region Win32 DLL Constants

        /// <summary>
        /// This name is used both as the DllImport target and by PDFView.FullDllPath to test
        /// whether the file exists in the application directory.
        /// </summary>
        public const string DllName = "fpdfview.dll";

        #endregion

        #region DLL Imports

        [DllImport(DllName, EntryPoint = "FPDF_InitLibrary", CallingConvention = CallingConvention.StdCall)]
        public static extern void FPDF_InitLibrary(IntPtr instance);

        [DllImport(DllName, EntryPoint = "FPDF_GetModuleMgr", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr FPDF_GetModuleMgr();

        [DllImport(DllName, EntryPoint = "FPDF_DestroyLibrary", CallingConvention = CallingConvention.StdCall)]
        public static extern void FPDF_DestroyLibrary();
                
        [DllImport(DllName, EntryPoint = "FPDF_UnlockDLL", CallingConvention = CallingConvention.StdCall)]
        public static extern void FPDF_UnlockDLL(string license_id, string unlock_code);

        /// <summary>
        /// file_path has no MarshalAs, so it is marshalled as ANSI, the DllImport default; the same
        /// holds for the strings of FPDF_UnlockDLL.
        /// </summary>
        [DllImport(DllName, EntryPoint = "FPDF_LoadDocument", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr FPDF_LoadDocument(string file_path, [MarshalAs(UnmanagedType.LPStr)]string password);

        /// <summary>
        /// data_buf must stay allocated while the document is open. PDFDocument keeps its copy in
        /// _pdfData and frees it only after closing the document.
        /// </summary>
        [DllImport(DllName, EntryPoint = "FPDF_LoadMemDocument", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr FPDF_LoadMemDocument(IntPtr data_buf, int size, [MarshalAs(UnmanagedType.LPStr)]string password);

        [DllImport(DllName, EntryPoint = "FPDF_LoadCustomDocument", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr FPDF_LoadCustomDocument(IntPtr fileAccess, [MarshalAs(UnmanagedType.LPStr)]string password);

        [DllImport(DllName, EntryPoint = "FPDF_GetLastError", CallingConvention = CallingConvention.StdCall)]
        public static extern int FPDF_GetLastError();

        [DllImport(DllName, EntryPoint = "FPDF_GetDocPermissions", CallingConvention = CallingConvention.StdCall)]
        public static extern int FPDF_GetDocPermissions(IntPtr document);

        [DllImport(DllName, EntryPoint = "FPDF_GetPageCount", CallingConvention = CallingConvention.StdCall)]
        public static extern int FPDF_GetPageCount(IntPtr document);

        [DllImport(DllName, EntryPoint = "FPDF_LoadPage", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr FPDF_LoadPage(IntPtr document, int page_index);

        [DllImport(DllName, EntryPoint = "FPDF_GetPageWidth", CallingConvention = CallingConvention.StdCall)]
        public static extern double FPDF_GetPageWidth(IntPtr page);

        [DllImport(DllName, EntryPoint = "FPDF_GetPageHeight", CallingConvention = CallingConvention.StdCall)]
        public static extern double FPDF_GetPageHeight(IntPtr page);

        [DllImport(DllName, EntryPoint = "FPDF_GetPageSizeByIndex", CallingConvention = CallingConvention.StdCall)]
        private static extern int FPDF_GetPageSizeByIndexNative(IntPtr document, int page_index, out double width, out double height);

        /// <summary>
        /// The native doubles are converted to int by casting, which truncates toward zero. For
        /// example, 612.9 by 791.5 becomes 612 by 791. The native result code is returned
        /// unchanged.
        /// </summary>
        public static int FPDF_GetPageSizeByIndex(IntPtr document, int page_index, out int width, out int height)
        {
            double w, h;
            int result = FPDF_GetPageSizeByIndexNative(document, page_index, out w, out h);
            width = (int)w;
            height = (int)h;
            return result;
        }

        [DllImport(DllName, EntryPoint = "FPDF_EnumPageSize", CallingConvention = CallingConvention.StdCall)]
        public static extern void FPDF_EnumPageSize(IntPtr document, IntPtr callback);

        /// <summary>
        /// FPDF_RenderPage draws into a device context, while the two calls below take a bitmap
        /// handle. All three take the flags built from PageRenderingFlag.
        /// </summary>
        [DllImport(DllName, EntryPoint = "FPDF_RenderPage", CallingConvention = CallingConvention.StdCall)]
        public static extern void FPDF_RenderPage(IntPtr dc, IntPtr page, int start_x, int start_y, int size_x, int size_y, int rotate, int flags);

        [DllImport(DllName, EntryPoint = "FPDF_RenderPageBitmap", CallingConvention = CallingConvention.StdCall)]
        public static extern void FPDF_RenderPageBitmap(IntPtr bitmap, IntPtr page, int start_x, int start_y, int size_x, int size_y, int rotate, int flags);

        [DllImport(DllName, EntryPoint = "FPDF_QuickDrawPage", CallingConvention = CallingConvention.StdCall)]
        public static extern void FPDF_QuickDrawPage(IntPtr bitmap, IntPtr page, int start_x, int start_y, int size_x, int size_y, int rotate, int flags);

        [DllImport(DllName, EntryPoint = "FPDF_ClosePage", CallingConvention = CallingConvention.StdCall)]
        public static extern void FPDF_ClosePage(IntPtr page);

        [DllImport(DllName, EntryPoint = "FPDF_CloseDocument", CallingConvention = CallingConvention.StdCall)]
        public static extern void FPDF_CloseDocument(IntPtr document);

        #endregion
    }

    /// <summary>
    /// Handles init & destroy. 
    /// </summary>
    public class PDFView : PDFViewWrapper
    {
        #region Private Static Data

        /// <summary>
        /// Holds the single instance created by Instance. _sync is the lock object, used only
        /// during that creation.
        /// </summary>
        private static PDFView _instance;
        private static object _sync = new object();

        #endregion

        #region Public Instance Properties

        /// <summary>
        /// Because it is static readonly, the path is computed once, when PDFView's static fields
        /// are initialized.
        /// </summary>
        public static readonly string FullDllPath = Path.Combine(ApplicationConstants.ApplicationDirectory, DllName);

        public static PDFView Instance
        {
            get
            {
                // The first check skips the lock once the instance exists. The second check,
                // inside the lock, stops two threads that both saw null from each constructing an
                // instance.
                if( null == _instance)
                {
                    lock(_sync)
                    {
                        if( null == _instance)
                        {
                            _instance = new PDFView();
                        }
                    }
                }

                return _instance;
            }
        }

        #endregion

        #region Creation / Disposal

        private PDFView()
        {
            // Init and unlock run only when the DLL file exists. Otherwise the singleton is still
            // created, but uninitialized, and the missing path has been logged. The library
            // receives the HINSTANCE of the module containing this type.
            if (DllExists())
            {
                FPDF_InitLibrary(Marshal.GetHINSTANCE(GetType().Module));
            
                FPDF_UnlockDLL("YOUR_LICENSE_ID", "YOUR_UNLOCK_CODE");
            }
        }

        bool DllExists()
        {
            // An error is logged every time the file is missing, including during the check made
            // from the finalizer.
            bool fileExists = File.Exists(FullDllPath);
            if (!fileExists)
            {
                Logger.Instance.Error(string.Format("Couldn't find '{0}'", FullDllPath));                
            }
            return fileExists;
        }

        ~PDFView()
        {
            // The try block keeps any exception inside the finalizer, where an unhandled one would
            // end the process, and logs it instead.
            try
            {
                // Destroy is skipped when the DLL file is absent, matching the constructor, which
                // initializes only when the file is present.
                if (DllExists())
                {
                    Logger.Instance.Debug("PDFView: Destroying Library ");
                    FPDF_DestroyLibrary();
                    Logger.Instance.Debug("PDFView: Library destroyed");
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        #endregion

        #region Public Static Methods

        public static string GetErrorCodeString()
        {
            // Reads the library's last error code and formats it with the overload below.
            return GetErrorCodeString(FPDF_GetLastError());
        }

        public static string GetErrorCodeString(int errorCode)
        {
            string msg = "PDFView error: ";

            // For example, 4 gives "PDFView error: password required or incorrect password". A
            // code outside 0–6, such as 9, reaches default and gives "PDFView error: 9".
            switch( (ErrorCode)errorCode)
            {
                case ErrorCode.FPDF_ERR_SUCCESS:
                    msg += "none";
                    break;

                case ErrorCode.FPDF_ERR_UNKNOWN:
                    msg += "unknown";
                    break;

                case ErrorCode.FPDF_ERR_FILE:
                    msg += "file not found or could not be opened";
                    break;

                case ErrorCode.FPDF_ERR_FORMAT:
                    msg += "file not in PDF format or corrupted";
                    break;

                case ErrorCode.FPDF_ERR_PASSWORD:
                    msg += "password required or incorrect password";
                    break;

                case ErrorCode.FPDF_ERR_SECURITY:
                    msg += "unsupported security scheme";
                    break;

                case ErrorCode.FPDF_ERR_PAGE:
                    msg += "page not found or invalid content";
                    break;

                default:
                    msg += errorCode;
                    break;
            }

            return msg;
        }

        #endregion
    }

    /// <summary>
    /// Wraps - FPDF_LoadDocument / FPDF_LoadMemDocument / FPDF_CloseDocument
    /// To load from a byte buffer: c# byte[] -- Marshal -->c array
    /// Needs a copy of the PDF data in unmanaged memory for LoadMemDocument/
    /// </summary>
    public class PDFDocument : IDisposable
    {
        #region Private Data
        /// <summary>
        /// Evaluating PDFView.Instance here creates the singleton when PDFDocument's static fields
        /// are initialized, and this static reference keeps it reachable.
        /// </summary>
        private static PDFView _instance = PDFView.Instance;
        /// <summary>
        /// _pdfData is IntPtr.Zero unless a byte-array load has allocated a copy. _document is
        /// IntPtr.Zero whenever no document is open.
        /// </summary>
        private IntPtr _pdfData;
        private IntPtr _document;
        #endregion

        #region Opening / Closing Methods

        /// <summary>
        /// Calls FPDF_LoadDocument -> document becomes available later in Document
        /// </summary>
        /// <param name="file_path"></param>
        public void Open(string file_path)
        {
            Open(file_path, null);
        }

        /// <summary>
        /// Calls FPDF_LoadDocument -> document becomes available later in Document
        /// </summary>
        /// <param name="file_path"></param>
        /// <param name="password"></param>
        public void Open(string file_path, string password)
        {
            // in case a prior document was opened, close it:
            Close();

            // A zero handle means failure. The cause is then read from FPDF_GetLastError and
            // thrown as a plain Exception.
            _document = PDFViewWrapper.FPDF_LoadDocument(file_path, password);

            if (_document == IntPtr.Zero)
            {
                throw new Exception(PDFView.GetErrorCodeString());
            }

            // Dispose calls GC.SuppressFinalize, so re-registering after each successful open lets
            // the finalizer close this document even if the object was disposed and then reused.
            GC.ReRegisterForFinalize(this);
        }

        /// <summary>
        /// Calls FPDF_LoadMemDocument -> document becomes available later in Document
        /// This method allocates a copy of data_buf in unmanaged memory.
        /// </summary>
        /// <param name="data_buf"></param>
        public void Open(byte[] data_buf)
        {
            Open(data_buf, null);
        }

        /// <summary>
        /// Calls FPDF_LoadMemDocument -> document becomes available later in Document
        /// This method allocates a copy of data_buf in unmanaged memory.
        /// To load from a byte buffer: c# byte[] -- Marshal -->c array
        /// </summary>
        /// <param name="data_buf"></param>
        /// <param name="password"></param>
        public void Open(byte[] data_buf, string password)
        {
            // in case a prior document was opened, close it:
            Close();

            int size = data_buf.Length;
            // The size is the byte count times Marshal.SizeOf(byte), which is 1, so a 50,000-byte
            // array allocates 50,000 bytes of task memory. A null array throws at Length before
            // anything is allocated.
            _pdfData = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(byte)) * size);
            Marshal.Copy(data_buf, 0, _pdfData, size);
            // If loading fails, the buffer stays recorded in _pdfData and is freed by the next
            // Close, by Dispose or by the finalizer.
            _document = PDFViewWrapper.FPDF_LoadMemDocument(_pdfData, size, password);

            if (_document == IntPtr.Zero)
            {
                throw new Exception(PDFView.GetErrorCodeString());
            }

            GC.ReRegisterForFinalize(this);
        }

        /// <summary>
        /// Frees unmanaged memory used to load a PDF from bytes.
        /// </summary>
        public void Close()
        {
            // close the document if there is one:
            if (_document != IntPtr.Zero)
            {
                // The document is closed before its buffer is freed, because a memory-loaded
                // document refers to that buffer.
                Logger.Instance.Debug("PDFDocument: closing document " + _document);

                PDFViewWrapper.FPDF_CloseDocument(_document);

                Logger.Instance.Debug(string.Format("PDFDocument: document {0} closed", _document));

                // Zeroing both handles makes any later Close do nothing until another Open.
                _document = IntPtr.Zero;
            }

            // destroys unmanaged memory if it exists
            if (_pdfData != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(_pdfData);
                _pdfData = IntPtr.Zero;
            }
        }

        #endregion

        #region Public Properties

        public int Permissions
        {
            get
            {
                // With no open document, this passes IntPtr.Zero to the native call; PageCount
                // below does the same.
                return PDFViewWrapper.FPDF_GetDocPermissions(_document);
            }
        }

        public int PageCount
        {
            get
            {
                return PDFViewWrapper.FPDF_GetPageCount(_document);
            }
        }

        public IntPtr Document
        {
            get
            {
                // This raw handle is meant for page calls such as FPDF_LoadPage. It is invalid
                // after Close, Dispose or another Open.
                return _document;
            }
        }

        #endregion

        #region Creation / Destruction

        public PDFDocument()
        {
        }

        public PDFDocument(string file_path)
        {
            // These constructors open at once and let Open's exception propagate. The object has
            // already been allocated, so its finalizer still runs Close and frees any buffer
            // copied before the failure.
            Open(file_path);
        }

        public PDFDocument(string file_path, string password)
        {
            Open(file_path, password);
        }

        public PDFDocument(byte[] data_buf)
        {
            Open(data_buf);
        }

        public PDFDocument(byte[] data_buf, string password)
        {
            Open(data_buf, password);
        }

        ~PDFDocument()
        {
            // Calls Close from the finalizer thread. This runs unless Dispose suppressed
            // finalization and no later Open re-registered it.
            Close();
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Close releases the document and the buffer first. Suppressing finalization
            // afterwards avoids a repeated Close from the finalizer.
            Close();
            GC.SuppressFinalize(this);
        }
        #endregion

    }
}

/*
 * Converts between WPF device-independent units and physical pixels using the screen's horizontal
 * DPI, and uses these conversions to keep windows and note dialogs on a visible working area.
 * Window placement compares the window's center with the working area converted to WPF units.
 * Dialog placement reads the saved dialog bounds from ApplicationContext, adjusts them for
 * multi-monitor layouts and for a lone monitor that no longer contains them, and cascades them
 * when more than one NoteViewDialogController exists. The remaining helpers find the Screen under
 * a window or point and compute centers.
 */
using Evernote.Common.Logging;
using Evernote.Common.Utils;
using Evernote.UI.Entities;
using Evernote.UI.UIControllers;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Drawing;
using System.Runtime.InteropServices;
using ApplicationContext = Evernote.UI.Entities.ApplicationContext;
using Point = System.Drawing.Point;

namespace Evernote.UI.Utils
{
    public static class GeometryUtils
    {
        /// <summary>
        /// WPF units are defined at 96 per inch, so at 96 DPI one WPF unit equals one device pixel.
        /// </summary>
        public const double WPFPixelBase = 96;

        /// <summary>
        /// Index passed to GetDeviceCaps to request the horizontal logical pixels per inch.
        /// </summary>
        private const int LogPixelsX = 88;

        [DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        #region Methods
        /// <summary>
        /// Horizontal DPI of the whole screen, read again on every access; the device context
        /// obtained here is released after the read.
        /// </summary>
        public static int DPI
        {
            get
            {
                IntPtr dc = WinAPI.GetDC(IntPtr.Zero);

                try
                {
                    return WinAPI.GetDeviceCaps(dc, LogPixelsX);
                }
                finally
                {
                    ReleaseDC(IntPtr.Zero, dc);
                }
            }
        }

        /// <summary>
        /// Example: 100 WPF units at 144 DPI give 100 * 144 / 96 = 150 device pixels. Each call
        /// reads DPI again, so each conversion acquires and releases a screen device context.
        /// </summary>
        public static double GetDevicePixels(double wpfPixels)
        {
            return wpfPixels * DPI / WPFPixelBase;
        }

        /// <summary>
        /// This is the inverse of GetDevicePixels: 150 device pixels at 144 DPI give 150 * 96 / 144
        /// = 100 WPF units.
        /// </summary>
        public static double GetWPFPixels(double devicePixels)
        {
            return devicePixels * WPFPixelBase / DPI;
        }

        #region Screen Dimensions


        /// <summary>
        /// Uses the primary display's working area as reported by SystemInformation.WorkingArea.
        /// </summary>
        public static void SetWindowLocation(Window window)
        {
            SetWindowLocation(window, SystemInformation.WorkingArea);
        }

        /// <summary>
        /// workingArea is expected in device pixels. It is converted to WPF units before it is
        /// compared with the window, whose Left, Top, Width and Height are in WPF units.
        /// </summary>
        public static void SetWindowLocation(Window window, Rectangle workingArea)
        {
            try
            {
                double width = GetWPFPixels(workingArea.Width),
                height = GetWPFPixels(workingArea.Height),
                top = GetWPFPixels(workingArea.Top),
                left = GetWPFPixels(workingArea.Left);

                // The converted values are truncated to int because System.Drawing.Rectangle holds
                // integers.
                Rectangle workingScreen = new Rectangle((int)left, (int)top, (int)width, (int)height);

                // Only a window whose center lies outside the area is moved. A window that is
                // partly off-screen but has its center inside stays where it is.
                if (!workingScreen.Contains(window.GetCenterPoint()))
                {
                    // The window is snapped to the area's top-left corner.
                    window.Left = left;
                    window.Top = top;

                    // A maximized window keeps its size. Otherwise the window is shrunk only when
                    // its width exceeds the area's width, and in that case its height is also
                    // capped.
                    if (window.WindowState != WindowState.Maximized && window.Width > width)
                    {
                        if (window.Width > width)
                        {
                            window.Width = width;
                        }

                        if (window.Height > height)
                        {
                            window.Height = height;
                        }
                    }
                }
            }
            catch (Exception e)
            { Logger.Instance.Error(e); }
        }

        public static double SetDialogTop()
        {
            return SetDialogTopLeft(true);
        }

        public static double SetDialogLeft()
        {
            return SetDialogTopLeft(false);
        }

        /// <summary>
        /// Computes one coordinate of the next note dialog position. The checks run in order.
        /// First, a lone monitor that no longer holds the saved dialog resets the position to the
        /// primary working area. Next, a dialog split across monitors is handled on its own.
        /// Finally, with more than one open note dialog, the saved position is cascaded by 30 units
        /// or pulled back toward the screen corner. Any exception is logged and falls back to the
        /// primary working area's top or left.
        /// </summary>
        private static double SetDialogTopLeft(bool isTop)
        {
            double screenWidth = GetWPFPixels(SystemInformation.WorkingArea.Width),
                screenHeight = GetWPFPixels(SystemInformation.WorkingArea.Height),
                screenTop = GetWPFPixels(SystemInformation.WorkingArea.Top),
                screenLeft = GetWPFPixels(SystemInformation.WorkingArea.Left);

            // When the saved dialog sits on the second monitor, the screen bounds used for
            // cascading switch to Screen.AllScreens[1].
            if ((SecondMonitorInUse() == true))
            {
                screenWidth = GetWPFPixels(Screen.AllScreens[1].WorkingArea.Width);
                screenHeight = GetWPFPixels(Screen.AllScreens[1].WorkingArea.Height);
                screenTop = GetWPFPixels(Screen.AllScreens[1].WorkingArea.Top);
                screenLeft = GetWPFPixels(Screen.AllScreens[1].WorkingArea.Left);
            }

            try
            {
                // The saved position is clamped so it is not above or left of the primary working
                // area. dialogBottom and dialogRight are the cascaded candidate, 30 units further
                // down and to the right.
                double dialogWidth = ApplicationContext.NoteDialogWidth,
                    dialogHeight = ApplicationContext.NoteDialogHeight,
                    top = ApplicationContext.NoteDialogTop,
                    left = ApplicationContext.NoteDialogLeft,
                    dialogTop = Math.Max(SystemInformation.WorkingArea.Top, top),
                    dialogLeft = Math.Max(SystemInformation.WorkingArea.Left, left),
                    dialogBottom = dialogTop + 30,
                    dialogRight = dialogLeft + 30;

                if (OpenDialogAfterSecondaryMonitorRemoved())
                {
                    return isTop ? SystemInformation.WorkingArea.Top : SystemInformation.WorkingArea.Left;
                }

                if (DialogIsSplit())
                {
                    if (isTop)
                    {
                        return top;
                    }

                    // Example: with a working-area width of 1920, a left of 0 and a dialog width
                    // of 600, 1920 + 600 > 0, so the result is 1920 - 600 = 1320, which puts the
                    // dialog's right edge at the primary area's width.
                    double rightPartWidth = (SystemInformation.WorkingArea.Width + dialogWidth) > SystemInformation.WorkingArea.Left ? (SystemInformation.WorkingArea.Width - dialogWidth) : (SystemInformation.WorkingArea.Left);

                    return rightPartWidth;
                }

                List<NoteViewDialogController> controllers = ExistingControllers.Instance.GetControllers<NoteViewDialogController>();

                // Cascading applies only when more than one note dialog controller exists. With
                // zero or one, the clamped saved position is returned.
                if (controllers != null && controllers.Count > 1)
                {
                    // If the cascaded dialog would pass the screen's right or bottom edge, it
                    // moves up and left by the smaller of its distances to the top and left edges.
                    // For example, top 200 and left 350 on a screen at 0,0 shift by 200 to 0 and
                    // 150. Otherwise it steps 30 units down and right.
                    if ((dialogWidth + dialogRight) > (screenWidth + screenLeft) ||
                        (dialogHeight + dialogBottom) > (screenHeight + screenTop))
                    {
                        double shift = Math.Min(dialogTop - screenTop, dialogLeft - screenLeft);

                        dialogTop -= shift;
                        dialogLeft -= shift;
                    }
                    else
                    {
                        dialogTop = dialogBottom;
                        dialogLeft = dialogRight;
                    }
                }

                return isTop ? dialogTop : dialogLeft;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }

            return isTop ? SystemInformation.WorkingArea.Top : SystemInformation.WorkingArea.Left;
        }

        /// <summary>
        /// True only with more than one monitor, when the saved dialog starts left of the primary
        /// area's width but its right edge passes it. Example: width 1920, left 1700 and dialog
        /// width 600 give 2300 &gt; 1920 and 1700 &lt; 1920, so the result is true.
        /// </summary>
        private static bool DialogIsSplit()
        {
            if (SystemInformation.MonitorCount > 1)
            {
                if ((ApplicationContext.NoteDialogLeft + ApplicationContext.NoteDialogWidth) > SystemInformation.WorkingArea.Width)
                {
                    return ApplicationContext.NoteDialogLeft < SystemInformation.WorkingArea.Width;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// With a single monitor, returns true when the saved main window's top-left point falls
        /// outside the working area. With several monitors it always returns false.
        /// </summary>
        public static bool OpenAppAfterSecondaryMonitorRemoved()
        {
            if (SystemInformation.MonitorCount == 1)
            {
                return !SystemInformation.WorkingArea.Contains((int)ApplicationContext.LeftWindow, (int)ApplicationContext.TopWindow);
            }

            return false;
        }

        /// <summary>
        /// This is the same single-monitor check for the note dialog. It compares the saved left
        /// and top with the working area's width and height instead of testing containment.
        /// </summary>
        private static bool OpenDialogAfterSecondaryMonitorRemoved()
        {
            if (SystemInformation.MonitorCount == 1)
            {
                return (ApplicationContext.NoteDialogLeft > SystemInformation.WorkingArea.Width || ApplicationContext.NoteDialogTop > SystemInformation.WorkingArea.Height);
            }

            return false;
        }

        /// <summary>
        /// The dialog counts as being on the second monitor when its saved left is at or beyond the
        /// primary working area's width minus the horizontal resize border thickness.
        /// </summary>
        private static bool SecondMonitorInUse()
        {
            if (SystemInformation.MonitorCount > 1)
            {
                return ApplicationContext.NoteDialogLeft >= SystemInformation.WorkingArea.Width - SystemInformation.HorizontalResizeBorderThickness;
            }

            return false;
        }

        /// <summary>
        /// Falls back to the primary screen's working area when window is null or when no screen is
        /// found.
        /// </summary>
        public static System.Drawing.Rectangle GetWorkingScreenAreaOrDefault(Window window)
        {
            System.Windows.Forms.Screen workingScreen = null;

            if (window != null)
            {
                workingScreen = GetWorkingScreen(window);
            }

            if (workingScreen != null)
            {
                return workingScreen.WorkingArea;
            }

            return System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
        }

        public static Screen GetWorkingScreen(int x, int y)
        {
            return GetWorkingScreen(null, x, y);
        }

        public static Screen GetWorkingScreen(System.Windows.Window window)
        {
            return GetWorkingScreen(window, 0, 0);
        }

        /// <summary>
        /// With a window, the screen is taken from its native handle and x and y are ignored.
        /// Without one, the method returns the first screen whose working area contains (x, y), or
        /// null.
        /// </summary>
        public static Screen GetWorkingScreen(System.Windows.Window window, int x, int y)
        {
            if (window != null)
            {
                return System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(window).Handle);
            }

            foreach (Screen s in System.Windows.Forms.Screen.AllScreens)
            {
                if (s.WorkingArea.Contains(x, y))
                {
                    return s;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the top-left point that centers the window in rect. For example, rect
        /// 0,0,1920x1080 and an 800x600 window give (560, 240). ActualWidth and ActualHeight are
        /// used as they are, with no DPI conversion.
        /// </summary>
        public static Point LocateAtCenter(this System.Drawing.Rectangle rect, System.Windows.Window window)
        {
            return new Point(((int)(rect.Width - window.ActualWidth) / 2) + rect.X, ((int)(rect.Height - window.ActualHeight) / 2) + rect.Y);
        }

        public static System.Windows.Point ToSystemWindowsPoint(this System.Drawing.Point p)
        {
            return new System.Windows.Point(p.X, p.Y);
        }

        public static Point GetCenterPoint(this Window window)
        {
            return GetCenterPoint((int)window.Left, (int)window.Top, (int)window.ActualWidth, (int)window.ActualHeight);
        }

        /// <summary>
        /// Integer division truncates, so left 10 and width 101 give x = 10 + 50 = 60.
        /// </summary>
        public static Point GetCenterPoint(int left, int top, int width, int height)
        {
            return new Point(left + width / 2, top + height / 2);
        }
        #endregion
        #endregion
    }
}

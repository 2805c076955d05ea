/*
 * Base controller for a ProgressDialog: it sets the bar value and the title, closes the dialog on
 * Finish, and turns the dialog's close into either a Cancel or a ProcessingFinish event. Closing
 * is the single decision point, where a bar below 100 means the work was stopped and a full bar
 * means it completed. Title changes and closing go through the base Invoke, and subclasses report
 * failures to listeners through InvokeException.
 */
using System;
using System.Windows;
using Evernote.Common.Logging;
using Evernote.UI.Dialogs;
using Evernote.UI.Properties;
namespace Evernote.UI.UIControllers
{
    public class ProgressDialogController : BaseController<ProgressDialog>
    {
        public bool IsIndeterminate
        {
            get { return _control.Progress.IsIndeterminate; }
            set { _control.Progress.IsIndeterminate = value; }
        }
        public bool IsCanceled
        {
            get;
            protected set;
        }
        public ProgressDialogController(ProgressDialog control)
            : base(control)
        {
            control.Closed += control_Closed;
        }
        void control_Closed(object sender, EventArgs e)
        {
            try
            {
                // Unhooked first so the decision below runs once per dialog.
                _control.Closed -= control_Closed;
                // The bar value decides the outcome: a close at 99.5 marks the work cancelled and
                // raises Cancel, a close at 100 raises ProcessingFinish unless a cancel was
                // already recorded.
                if (_control.Progress.Value < 100)
                {
                    IsCanceled = true;
                    if (Cancel != null)
                    {
                        Cancel();
                    }
                }
                else if ((ProcessingFinish != null) && !IsCanceled)
                {
                    ProcessingFinish(Control);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }
        public void UpdateProgress(double progress, bool doEvents)
        {
            try
            {
                // Progress arriving after disposal is dropped, and an indeterminate bar is never
                // given a value here.
                if (Disposed)
                    return;
                if (!IsIndeterminate)
                {
                    SetProgress(progress, doEvents);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }
        public void UpdateProgress(double progress)
        {
            UpdateProgress(progress, true);
        }
        void SetProgress(double progress, bool doEvents)
        {
            try
            {
                _control.Progress.Value = progress;
                // UIDownloader passes false here for each download tick; the single-argument
                // overload always passes true.
                if (doEvents)
                    DoEvents();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }
        public void UpdateStatus(string status)
        {
            try
            {
                if (_control != null)
                {
                    Action<string> act = SetTitle;
                    Invoke(act, new object[] { status });
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }
        void SetTitle(string title)
        {
            try
            {
                // A null status clears the title rather than failing.
                _control.Title = (title ?? string.Empty);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }
        public virtual void Finish()
        {
            try
            {
                // Close runs inside the delegate so a failing Close is logged there; the close in
                // turn runs control_Closed, which raises Cancel or ProcessingFinish.
                Action act =
                    delegate { 
                    try
                    {
                        _control.Close();
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.Error(ex);
                    }
                    };
                Invoke(act);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }
        public static ProgressDialogController CreateProgressDialog(Window parent)
        {
            return CreateProgressDialog(parent, ProgressDialogType.Common);
        }
        public static ProgressDialogController CreateProgressDialog(Window parent, ProgressDialogType type)
        {
            // The dialog is created with the given owner and the controller it exposes is
            // returned, so callers never build the controller themselves.
            return new ProgressDialog(type) { Owner = parent }.Controller;
        }
        public void Show()
        {
            try
            {
                _control.ShowCustomDialog();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }
        public event Action Cancel;
        public event Action<ProgressDialog> ProcessingFinish;
        protected void OnInvokeException(Exception ex)
        {
            // With no subscriber the exception goes no further than the caller's log entry.
            if (InvokeException != null)
            {
                InvokeException(Control, ex);
            }
        }
        public event Action<ProgressDialog, Exception> InvokeException;
    }
}

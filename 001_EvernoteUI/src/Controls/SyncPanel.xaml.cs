/*
 * Sync panel with a progress bar and a sync button. Outside the designer it attaches a
 * SyncPanelController, exposes methods that set or reset the bar, and relays button clicks to
 * OnSyncClick subscribers.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Evernote.Common.Logging;
using Evernote.UI.UIControllers;
using System.Runtime.CompilerServices;

namespace Evernote.UI.Controls
{
    public partial class SyncPanel : UserControl
    {
        public SyncPanel()
        {
            InitializeComponent();
            // Skipped in the designer, so no controller is created at design time.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                var controller = new SyncPanelController(this);
            }
        }
        public void SyncProgress(Int32 currentValue, Int32 maximum)
        {
            pbSyncProgress.Value = currentValue;
            pbSyncProgress.Maximum = maximum;
        }

        public void SyncFinished()
        {
            pbSyncProgress.Value = 0;
            // Returns the bar to an empty state on a 0–100 scale.
            pbSyncProgress.Maximum = 100;
        }

        private event Action mSyncClick;
        public event Action OnSyncClick
        {
            // Both the Synchronized attribute and lock(this) serialize adds and removes on the
            // backing delegate.
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            add
            {
                lock (this) { mSyncClick += value; }
            }
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            remove
            {
                lock (this) { mSyncClick -= value; }
            }
        }

        void sync_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Copied to a local so the null check and the call use the same delegate, even if
                // a handler is removed in between.
                var openSync = mSyncClick;
                if (openSync != null)
                {
                    openSync();
                }
            }
            catch(Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        public void ShowSyncDialog(bool startSync, string userName, string password)
        {
        }
    }
}

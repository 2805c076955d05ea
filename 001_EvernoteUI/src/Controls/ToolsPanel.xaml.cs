/*
 * Hosts the toolbar user control and wires two controllers: a quota controller created at
 * construction (outside design mode) and a tools controller created when the control first loads.
 * Width requests from the tools controller are forwarded to GetNeedWidth subscribers. Quota status
 * frames are passed to the control's Dispatcher, where each selects one slice of the quota
 * button's image. Exceptions in these paths are logged, not rethrown.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using Evernote.Core.Helpers;
using Evernote.UI.Entities;
using Evernote.UI.UIControllers;
using Rect = System.Windows.Rect;
using RoutedEventArgs = System.Windows.RoutedEventArgs;

namespace Evernote.UI.Controls
{
    /// <summary>
    /// Interaction logic for ToolsPanel.xaml
    /// </summary>
    public partial class ToolsPanel : UserControl
    {
        /// <summary>
        /// Size of one quota indicator slice; slices sit side by side horizontally, so a frame
        /// index maps to an x offset.
        /// </summary>
        private const int _frameWidth = 128;
        private const int _frameHeight = 34;

        private bool _loaded;
        public   ToolsPanelController Controller { get; private set; }
        private readonly QuotaStatusController _quotaStatusController;

        public event Action<double> GetNeedWidth;

        /// <summary>
        /// Инициализирует новый экземпляр <see cref="ToolsPanel"/> класса
        /// </summary>
        public ToolsPanel()
        {
            InitializeComponent();

            // In the designer, no handlers or controllers are attached, so Controller stays null.
            if (DesignerProperties.GetIsInDesignMode(this) == false)
            { 
                Loaded += ToolsPanel_Loaded;
                _quotaStatusController           =  new QuotaStatusController(this);
                _quotaStatusController.QuotaStatusChanged  += UpdateQuotaStatusIndicator;
            }

        }

        /// <summary>
        /// Обработчик события Loaded
        /// </summary>
        private void ToolsPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control is re-added to the visual tree; the flag
            // stops a second controller and duplicate GetNeedWidth subscription.
            if (_loaded)
                return;

            Controller = null;
            Controller = new ToolsPanelController(this);
            Controller.GetNeedWidth += Controller_GetNeedWidth;
            tools.ButtonsType = ApplicationContext.ToolbarButtonsType;
            Controller.ChangedToolsStyle (tools.ButtonsType);
            _loaded = true;
        }

        private void Controller_GetNeedWidth(double obj)
        {
            try
            {
                if (GetNeedWidth != null)
                {
                    GetNeedWidth(obj);
                }
            }
            catch (Exception ex)
            {
                Common.Logging.Logger.Instance.Error(ex);
            }
        }

        private void UpdateQuotaStatusIndicator(int frame)
        {
            try
            {
                // The frame is handed to SafelyInvoker with the control's Dispatcher rather than
                // applied directly here.
                SafelyInvoker.Invoke(Dispatcher, new Action<int>(UpdateQuotaInternal), new object[] { frame });
            }
            catch (Exception ex)
            {
                Common.Logging.Logger.Instance.Error(ex);
            }
        }

        private void UpdateQuotaInternal(int frame)
        {
            try
            {
                // Frame 2 gives Rect(256, 0, 128, 34), the third slice.
                Utils.ImageSourceUtil.SetViewbox(tools.btnQuotaStatus, new Rect(
                    frame*_frameWidth, 0, _frameWidth, _frameHeight));
            }
            catch (Exception ex)
            {
                Common.Logging.Logger.Instance.Error(ex);
            }
        }
    }
}

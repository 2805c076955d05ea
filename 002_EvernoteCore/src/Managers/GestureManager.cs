/*
 * Forwards native pan and zoom gestures to .NET events. The constructor only creates the helper.
 * Initialize must be called to attach the handlers, and Initialized becomes true only then.
 * Dispose releases the helper and sets it to null, so Initialize cannot run after Dispose.
 */
using Evernote.Core.NativeObjects;

namespace Evernote.Core.Managers
{
    public class GestureManager: BaseManager
    {
        private GestureHelper _helper;

        /// <summary>
        /// Set to true only by Initialize. It is never reset to false.
        /// </summary>
        public bool Initialized { get; protected set; }

        public event OnPanGesture PanGesture;

        public event OnZoomGesture ZoomGesture;

        public GestureManager(Facade facade)
            : base(facade)
        {
            _helper = new GestureHelper();
        }

        private void OnZoomGesture(int startX, int startY, double zoomFactor)
        { 
            if (ZoomGesture != null)
            { 
                ZoomGesture(startX, startY, zoomFactor); 
            }
        }

        private void OnPanGesture(int startX, int startY, int deltaX, int deltaY)
        {
            if (PanGesture != null)
            {
                PanGesture(startX, startY, deltaX, deltaY);
            }
        }

        /// <summary>
        /// This override does not check _disposed. A second call would call Dispose on a null
        /// _helper.
        /// </summary>
        public override void Dispose()
        { 
            _helper.Dispose();
            _helper = null;

            base.Dispose();
        }

        public void Initialize()
        { 
           _helper.OnPanGesture = OnPanGesture;
           _helper.OnZoomGesture = OnZoomGesture;
           _helper.SetCallbacks();
           Initialized = true;
        }
    }
}

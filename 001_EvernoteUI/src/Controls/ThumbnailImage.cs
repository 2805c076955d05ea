/*
 * Shows a note's thumbnail. On load it takes a source cached under Note.Uid in a static table, or
 * else shows the default thumbnail and queues a LoadThumbnailTask whose result is applied through
 * the Dispatcher. Each new source is frozen and then laid out: the image becomes a square whose
 * side comes from the enclosing CustomWrapPanel, and the parent Border is sized to the
 * aspect-fitted image. Later side changes arrive through the static
 * CustomWrapPanel.OnAdjustBorders event, which each instance joins on construction and load and
 * leaves on unload. Unloading also cancels the pending task and clears Source.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using Evernote.Core.Entities;
using Evernote.Common.Logging;
using Evernote.UI.UIControllers;
using Evernote.UI.Utils;
using Evernote.Core.Helpers;
using System.Collections;
using Evernote.UI.Controllers;
using Evernote.Core.TaskProcessorCore;


namespace Evernote.UI.Controls
{
    public class ThumbnailImage : Image
    {
        /// <summary>
        /// Handed to every LoadThumbnailTask as its PredefinedSize.
        /// </summary>
        public int? FixedSizeNumber { get; set; }

        public static CustomWrapPanel ParentPanel { get; protected set; }
        public static void SetParentPanel(CustomWrapPanel panel)
        {
            try
            {
                if (ParentPanel != panel)
                {
                    ParentPanel = panel;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }


        static ThumbnailImage()
        {
            _buffer = new Hashtable();
        }
        /// <summary>
        /// Side last applied by AdjustBorders. The value -1 means none has been applied yet, so the
        /// next call lays the image out.
        /// </summary>
        private double _prevSide = -1;

        public ThumbnailImage()
        {
            Unloaded += ThumbnailImage_Unloaded;
            Loaded += ThumbnailImage_Loaded;
            CustomWrapPanel.OnAdjustBorders += CustomWrapPanel_OnAdjustBorders;
            _lastLoadedSize = 0;
        }

        /// <summary>
        /// ThumbnailController's size number at the moment the last load completed, and 0 before
        /// that. AdjustThumbnail compares against it to skip needless reloads.
        /// </summary>
        int _lastLoadedSize;
        /// <summary>
        /// Set on the first Loaded and cleared on Unloaded, so extra Loaded events without an
        /// unload between them start no further loads.
        /// </summary>
        private bool _onceLoaded;


        /// <summary>
        /// Runs at most once per load. A cached source for the note is shown without loading.
        /// Otherwise the default thumbnail shows while a background task loads the real one.
        /// </summary>
        private void ThumbnailImage_Loaded(object sender, RoutedEventArgs e1)
        {
            // Removing before adding keeps this instance subscribed once, even though the
            // constructor already subscribed it.
            CustomWrapPanel.OnAdjustBorders -= CustomWrapPanel_OnAdjustBorders;
            CustomWrapPanel.OnAdjustBorders += CustomWrapPanel_OnAdjustBorders;
            if (_onceLoaded)
            {
                return;
            }
            _onceLoaded = true;
            if (DataContext != null)
            {

                if (DataContext is Note)
                {
                    if (_buffer[Note.Uid] != null)
                    {
                        SetThumbnail(_buffer[Note.Uid]);
                        return;
                    }
                    SetThumbnail(ThumbnailConverter.DefaultThumb);

                    StartLoadTask(Note, false);
                }
            }
        }
        private LoadThumbnailTask _currentTask;
        /// <summary>
        /// Shared by all instances and keyed by Note.Uid. Only Dump writes to it and only ClearDump
        /// empties it; completed loads do not fill it.
        /// </summary>
        static Hashtable _buffer;

        /// <summary>
        /// Stores the current Source under the note's Uid. A null Source is stored too, and the
        /// Loaded handler treats a null entry as a cache miss.
        /// </summary>
        public void Dump()
        {
            if (Note != null)
            {
                _buffer[Note.Uid] = Source;
            }
        }

        public static void ClearDump()
        {
            _buffer.Clear();
        }

        private void ThumbnailImage_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                CustomWrapPanel.OnAdjustBorders -= CustomWrapPanel_OnAdjustBorders;
                _onceLoaded = false;

                // The next Loaded starts over from the cache or a new task, because _onceLoaded
                // has been reset.
                Source = null;
                if (_currentTask != null)
                {
                    _currentTask.Cancel();
                    _currentTask = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        public Note Note
        {
            get
            {
                return DataContext as Note;
            }
        }

        void CustomWrapPanel_OnAdjustBorders(CustomWrapPanel panel, double size, bool force)
        {
            try
            {
                AdjustBorders(panel, size, force);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void StartLoadTask(Note note, bool renew)
        {
            if (note != null)
            {
                _currentTask = new LoadThumbnailTask(note.Uid);
                _currentTask.ExecuteCompleted += LoadThumbnail_ExecuteCompleted;
                _currentTask.RenewImage = renew;
                _currentTask.PredefinedSize = FixedSizeNumber;
                TaskProcessorController.Instance.PushTask(_currentTask);
            }
        }
        public void AdjustThumbnail(bool renew)
        {
            // Reloads only when forced or when the controller's size number differs from the one
            // recorded at the last completed load. For example, a recorded 2 with a current 3
            // triggers a load, while 3 with 3 does not.
            if (renew || _lastLoadedSize != ThumbnailController.Instance.CurrentSizeNumber)
            {
                AdjustThumbnail(new Size(Width, Height), renew);
            }
        }

        private void AdjustThumbnail(Size size, bool renew)
        {
            // Nothing is loaded without a Note as DataContext, or when either dimension is zero.
            if (DataContext == null || !(DataContext is Note) || size.Width == 0 || size.Height == 0)
            {
                return;
            }
            StartLoadTask(Note, renew);

        }


        void LoadThumbnail_ExecuteCompleted(Task arg1, TaskFinishEventArgs arg2)
        {
            try
            {
                // The handler unsubscribes itself first, so each task reports to this image only
                // once.
                arg1.ExecuteCompleted -= LoadThumbnail_ExecuteCompleted;
                // A null result falls back to the default thumbnail. Because SetThumbnail assigns
                // Source, it is run through the control's Dispatcher.
                object src = arg1.Result ?? ThumbnailConverter.DefaultThumb;
                if (src != null)
                {
                    _lastLoadedSize = ThumbnailController.Instance.CurrentSizeNumber;
                    Action<object> act = SetThumbnail;
                    SafelyInvoker.Invoke(Dispatcher, act, src);
                }
                ((LoadThumbnailTask)(arg1)).LoadedThumbnail = null;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void SetThumbnail(object src)
        {
            try
            {
                ImageSource msrc = null;
                if (src is ImageSource)
                {
                    msrc = (ImageSource)src;
                }
                else
                {
                    // A value that is not an ImageSource, such as a string, Uri or stream, goes
                    // through ImageSourceConverter. A value it cannot convert ends in the catch
                    // block and is logged.
                    ImageSourceConverter conv = new ImageSourceConverter();
                    msrc = conv.ConvertFrom(src) as ImageSource;
                }
                 

                // Freezing makes the source read-only and usable from any thread. A source that
                // cannot be frozen is assigned as it is.
                if (msrc != null && msrc.CanFreeze && !msrc.IsFrozen)
                {
                    msrc.Freeze();
                }
              
                Source = msrc;

                // A new image can have a different aspect ratio, so the forced layout recomputes
                // the Border even when the side is unchanged.
                AdjustBorders(true);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        public void AdjustBorders(bool forse)
        {
            // Applies only inside a CustomWrapPanel that is in thumbnail view; anywhere else the
            // image keeps its current size.
            CustomWrapPanel panel = VisualTreeUtils.GetParent<CustomWrapPanel>(this);
            if (panel != null && panel.ThumbnailView)
            {
                double side = panel.CalculateThumbnailWidth();
                AdjustBorders(panel, side, forse);
            }
        }

        public void AdjustBorders(CustomWrapPanel panel, double side, bool forse)
        {
            // forse clears the remembered side, so the equality check below cannot skip the
            // layout.
            if (forse)
            {
                _prevSide = -1;
            }
            if (side == _prevSide)
            {
                return;
            }
            // Layout is applied only when the image sits directly in a Border, but _prevSide is
            // recorded in either case.
            if (panel != null && Parent != null && Parent is Border)
            {
                if (panel.SmartZoomEnabled)
                {
                    side += 0;
                }
                if (side < 0)
                {
                    side = 0;
                }
                Width = side;
                Height = side;
                int width, height;
                CalculateNewImage(out width, out height);
                Border cont = (Border)Parent;
                if (panel.SmartZoomEnabled)
                {
                    width = width;
                    height = height;
                }
                if (width < 0)
                {
                    width = 0;
                }
                if (height < 0)
                {
                    height = 0;
                }
                cont.Width = width;
                cont.Height = height;
            }
            _prevSide = side;
        }


        /// <summary>
        /// Fits the source into the current Width and Height with a single scale factor. Example: a
        /// 200x100 bitmap in a 100x100 square gives factors 0.5 and 1.0; the smaller, 0.5, wins,
        /// giving 100x50. Bitmaps use their pixel size and other sources their Width and Height. No
        /// source, or a side of 1 or less, gives 0x0.
        /// </summary>
        private void CalculateNewImage(out int width, out int height)
        {
            width = 0;
            height = 0;
            if (Source == null)
            {
                return;
            }
            BitmapSource bsource = Source as BitmapSource;
            int oldWidth, oldHeight;
            if (bsource != null)
            {
                oldWidth = bsource.PixelWidth;
                oldHeight = bsource.PixelHeight;
            }
            else
            {
                oldWidth = (int)Source.Width;
                oldHeight = (int)Source.Height;
            }
            if (oldWidth <= 1 || oldHeight <= 1)
            {
                return;
            }
            double koef = Width / oldWidth;
            double koef2 = Height / oldHeight;
            koef = Math.Min(koef, koef2);
            width = (int)(koef * oldWidth);
            height = (int)(koef * oldHeight);
        }
    }
}

/*
 * Wraps a native image handle and sends selection, width, source and cache calls to the
 * ChromeWrapper. Src keeps the last source the wrapper accepted, which RefreshImage uses to reload
 * the image.
 */
using System;

namespace Evernote.UI.UIControllers
{
    public class ChromeImage
    {
        private IntPtr _imageRef;
        private ChromeWrapper _wrapper;
        private string _imageSrc;

        public IntPtr ImageRef
        {
            get { return _imageRef; }
        }

        public string Src
        {
            get { return _imageSrc; }
            internal set { _imageSrc = value; }
        }

        /// <summary>
        /// Neither argument is checked here, so a null wrapper fails only on the first forwarded
        /// call.
        /// </summary>
        public ChromeImage(ChromeWrapper wrapper, IntPtr imageRef)
        {
            this._imageRef = imageRef;
            this._wrapper = wrapper;
        }

        public void SelectImage()
        {
            _wrapper.SelectImage(this, true);
        }

        public bool IsSelected
        {
            get { return _wrapper.IsImageSelected(this); }
        }

        public void DropSelection()
        {
            _wrapper.SelectImage(this, false);
        }

        public void SetWidthAttribute(int width)
        {
            _wrapper.SetImageWidth(this, width);
        }

        public void RemoveWidthAttribute()
        {
            _wrapper.SetImageWidth(this, -1);
        }

        /// <summary>
        /// Src changes only when the wrapper reports success, so on false the previous source
        /// stays.
        /// </summary>
        public bool UpdateImageSrc(string source)
        {
            DropCache();

            if (this._wrapper.SetImageSrc(this, source))
            {
                _imageSrc = source;
                return true;
            }

            return false;
        }

        public bool DropCache()
        {
            return this._wrapper.DropImageCache(this);
        }

        public void RefreshImage()
        {
            // The cache is dropped here and again inside UpdateImageSrc before the same Src is set
            // again.
            DropCache();
            UpdateImageSrc(Src);
        }
    }
}

/*
 * Wraps a native element handle and forwards style changes for it to the ChromeWrapper it was
 * built with; Hide and Show set the CSS display property to none or block.
 */
using System;

namespace Evernote.UI.UIControllers
{
  public class ChromeElement
  {
    private readonly IntPtr _elementRef;
    private ChromeWrapper _wrapper;

    public IntPtr ElementRef
    {
      get { return _elementRef; }
    }

    /// <summary>
    /// Rejects a zero handle and a null wrapper, so every instance holds both.
    /// </summary>
    public ChromeElement(ChromeWrapper wrapper, IntPtr elementRef)
    {
      if (elementRef == IntPtr.Zero)
      {
        throw new ArgumentNullException("elementRef");
      }

      if (wrapper == null)
      {
        throw new ArgumentNullException("wrapper");
      }

      _elementRef = elementRef;
      _wrapper = wrapper;
    }

    public void SetStyleProperty(string key, string value)
    {
      this._wrapper.SetElementStyleProperty(_elementRef, key, value);
    }

    public void Hide()
    {
      SetStyleProperty("display", "none");
    }

    public void Show()
    {
      SetStyleProperty("display", "block");
    }
  }

}

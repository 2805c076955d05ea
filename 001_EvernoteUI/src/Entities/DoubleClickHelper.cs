/*
 * Raises MouseDoubleClick when two mouse-ups land on elements whose DataContext is the same T
 * instance within one second. The caller passes every mouse-up to ProcessMouseUp, and any error is
 * logged rather than thrown.
 */
using System;
using System.Windows.Input;
using System.Windows;
using Evernote.Common.Logging;

namespace Evernote.UI.Entities
{
  public class DoubleClickHelper<T> where T : class
  {
    DateTime _lastMouseUpTime;
    T _lastHitObject;
    readonly TimeSpan _minimalSpan;
    public event Action<T> MouseDoubleClick;

    public DoubleClickHelper()
    {
      _minimalSpan = new TimeSpan(0, 0, 0, 1, 0);
    }
    public void ProcessMouseUp(MouseButtonEventArgs e)
    {
      try
      {
        if (e.OriginalSource is FrameworkElement &&
          MouseDoubleClick != null)
        {
          FrameworkElement frameworkElement = (FrameworkElement)e.OriginalSource;
          if (frameworkElement.DataContext is T)
          {
            TimeSpan span = DateTime.Now.Subtract(_lastMouseUpTime);
            T currentHitObject = (T)frameworkElement.DataContext;
            // Objects are compared by reference, so the second release may fall on another element
            // bound to the same object. The time stamp below updates on every call, even when the
            // source does not match, so each release restarts the one-second window.
            if (span <= _minimalSpan && _lastHitObject == currentHitObject)
            {
              MouseDoubleClick(currentHitObject);
            }

            _lastHitObject = currentHitObject;
          }
        }
        _lastMouseUpTime = DateTime.Now;
      }
      catch (Exception ex)
      {
        Logger.Instance.Error(ex);
      }
    }
  }
}

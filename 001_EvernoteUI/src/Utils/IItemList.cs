/*
 * Contract exposing a routed MenuItemClick event for item list controls.
 */
using System.Windows;

namespace Evernote.UI.Utils
{
    public interface IItemList
    {
        event RoutedEventHandler MenuItemClick;
    }
}

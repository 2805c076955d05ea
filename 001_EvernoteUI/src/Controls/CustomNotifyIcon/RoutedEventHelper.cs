/*
 * Raises routed events and adds or removes their handlers on any DependencyObject by dispatching
 * to UIElement or ContentElement, the two types that define these methods without sharing an
 * interface for them. A target of any other type, or null, matches neither check and is skipped
 * without an error.
 */
using System.Windows;

namespace Evernote.UI.Controls.CustomNotifyIcon
{
    /// <summary>
    /// Highly sophisticated class to raise the routed event on one or the
    /// other type.
    /// </summary>
    internal static class RoutedEventHelper
    {
        internal static void RaiseEvent(DependencyObject target, RoutedEventArgs args) {
            if (target is UIElement) {
                (target as UIElement).RaiseEvent(args);
            }
            else if (target is ContentElement) {
                (target as ContentElement).RaiseEvent(args);
            }
        }

        internal static void AddHandler(DependencyObject element, RoutedEvent routedEvent, System.Delegate handler) {
            if (element is UIElement) {
                (element as UIElement).AddHandler(routedEvent, handler);
            }
            else if (element is ContentElement) {
                (element as ContentElement).AddHandler(routedEvent, handler);
            }
        }

        internal static void RemoveHandler(DependencyObject element, RoutedEvent routedEvent, System.Delegate handler) {
            if (element is UIElement) {
                (element as UIElement).RemoveHandler(routedEvent, handler);
            }
            else if (element is ContentElement) {
                (element as ContentElement).RemoveHandler(routedEvent, handler);
            }
        }
    }
}

using System;

namespace Evernote.UI.Helper
{
    /// <summary>
    /// Marks a dependency property key whose changes the control also announces through
    /// PropertyChanged.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class DependensyPropertyRaisePropertyChangedAttribute : Attribute
    {
    }
}

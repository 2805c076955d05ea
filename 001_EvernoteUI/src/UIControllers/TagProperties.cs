/*
 * Holds a tag item's index, expansion state, data context and property type as plain settable
 * values.
 */
using System;

namespace Evernote.UI.UIControllers
{
    public class TagProperties
    {
        public int Index { get; set; }
        public bool IsExpanded { get; set; }
        public bool SetByIndex { get; set; }
        public object DataContext { get; set; }
        public PropertyType Property { get; set; }

    }
}

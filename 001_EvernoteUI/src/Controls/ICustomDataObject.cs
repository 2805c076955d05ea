/*
 * Extends the WPF IDataObject contract with one parameterless RemoveData method.
 */
using System.Windows;

namespace Evernote.UI.Controls
{
    public interface ICustomDataObject : IDataObject
    {
        void RemoveData();
    }
}

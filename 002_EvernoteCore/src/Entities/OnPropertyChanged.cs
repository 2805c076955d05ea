/*
 * Callback type passing an object's uid with its old and new value.
 */
namespace Evernote.Core.Entities
{
  public delegate void OnPropertyChanged<T>(int objectUid, T previousValue, T newValue);
}

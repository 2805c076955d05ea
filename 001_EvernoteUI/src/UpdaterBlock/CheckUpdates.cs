/*
 * Update check callback that takes a fireNotFound flag and returns a bool.
 */
namespace Evernote.UI.UpdaterBlock
{
    public delegate bool CheckUpdates(bool fireNotFound);
}

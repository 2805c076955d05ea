/*
 * Three stages at which a controller is assigned: constructor, initialized, loaded.
 */
namespace Evernote.UI.UIControllers
{
    public enum ControllerAssignTime
    {
        Constructor,

        ControlInitialized,

        ControlLoaded
    }
}

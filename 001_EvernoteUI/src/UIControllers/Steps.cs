/*
 * Three ordered steps, First through Third, valued zero to two.
 */
namespace Evernote.UI.UIControllers
{
    public enum Steps
    {
        First,

        Second,

        Third
    }
}

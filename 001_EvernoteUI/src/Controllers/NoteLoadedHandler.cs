/*
 * Declares two delegate types with one shared signature: void, taking a Note.
 */
using Evernote.Core.Entities;

namespace Evernote.UI.Controllers
{
    public delegate void NoteLoadedEventHandler(Note note);
    public delegate void NoteLoadedForDisplayEventHandler(Note note);
}

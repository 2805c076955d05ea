/*
 * Checks that DeleteOldResources removes resources flagged as deleted from the note's list, keeps
 * the others, and leaves the note's change flags as they were, here Title.
 */
using Evernote.Core.Entities;
using Evernote.UI.Controllers;
using Xunit;

namespace Tests.UI
{
    public class NoteControllerTests
    {
        [Fact]
        public void LeavingANoteDropsTheResourcesASaveDeletedWithoutMarkingAChange()
        {
            var note = new Note(1);
            var kept = new Resource(2);
            note.Resources.Add(kept);
            note.Resources.Add(new Resource(3) { IsDeleted = true });
            note.NoteChanges = NoteChanges.Title;

            NoteController.Instance.DeleteOldResources(note);

            Assert.Equal(new[] { kept }, note.Resources);
            Assert.Equal(NoteChanges.Title, note.NoteChanges);
        }
    }
}

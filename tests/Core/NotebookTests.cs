using Evernote.Core.Entities;
using Xunit;

namespace Tests.Core
{
    public class NotebookTests
    {
        // A notebook made in this session is copied into the listed one (NotebookController) with
        // no notes, not null, so deleting it counts none.
        [Fact]
        public void NewNotebookHasNoNotes()
        {
            var listed = new Notebook(0, "Work", NotebookFlags.None);

            new Notebook(7, "Work", NotebookFlags.SynchronizedNotebook).Copy(listed);

            Assert.Empty(listed.Notes);
        }
    }
}

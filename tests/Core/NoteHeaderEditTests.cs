using System;
using System.Globalization;
using System.Threading;
using Evernote.Common.Constants;
using Evernote.Core.Entities;
using Xunit;

namespace Tests.Core
{
    public class NoteHeaderEditTests
    {
        // Saving a note (NoteController.UpdateNote) moves its updated date for an edit of the note
        // itself, but not when the edit is of its dates, tags, due date or place names.
        [Theory]
        [InlineData(NoteChanges.Title, true)]
        [InlineData(NoteChanges.DateCreated, false)]
        [InlineData(NoteChanges.Title | NoteChanges.DateUpdated, false)]
        [InlineData(NoteChanges.Tags, false)]
        [InlineData(NoteChanges.GeoCountry | NoteChanges.Latitude, false)]
        [InlineData(NoteChanges.None, false)]
        public void SaveMovesTheUpdatedDateOnlyForEditsOfTheNoteItself(NoteChanges changes, bool moves)
        {
            var note = new Note(1) { NoteChanges = changes };

            Assert.Equal(moves, note.ShouldForceDateUpdated());
        }

        // The location link's "view on map" address writes the position with a point whatever the
        // user's culture.
        [Fact]
        public void MapLinkWritesThePositionInvariantly()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                string link = ApplicationConstants.OnViewOnMap(48.5, -2.25);

                Assert.StartsWith("https://", link);
                Assert.EndsWith("/map?lat=48.5&lon=-2.25", link);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}

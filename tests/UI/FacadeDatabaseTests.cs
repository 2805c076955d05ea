/*
 * Checks the facade's events and state when opening a database fails. The before-open event fires,
 * and the error event receives a DatabaseOpenException carrying the opener object passed in.
 * Neither the after-open nor the before-close event runs, and the facade ends neither connected
 * nor closing.
 */
using System;
using Evernote.Common.Utils;
using Evernote.Core.Managers;
using Xunit;

namespace Tests.UI
{
    public class FacadeDatabaseTests
    {
        // The native engine is absent here, so every open fails the way a broken database does.
        [Fact]
        public void FailedOpenReportsTheOpenerAndLeavesTheFacadeClosed()
        {
            var facade = new Facade();
            var opener = new object();
            Exception error = null;
            bool beforeOpen = false, afterOpen = false, beforeClose = false;
            facade.OnBeforeDatabaseOpen += () => beforeOpen = true;
            facade.OnAfterDatabaseOpen += () => afterOpen = true;
            facade.OnBeforeDatabaseClose += args => beforeClose = true;
            facade.OnDatabaseOpenError += ex => error = ex;

            bool opened = facade.OpenDatabase("user.exb", "user", null, opener);
            // Closing after a failed open must raise no before-close event and leave no closing
            // state behind.
            facade.CloseDatabase(CloseDatabaseArguments.Default);

            Assert.False(opened);
            Assert.True(beforeOpen);
            Assert.False(afterOpen);
            Assert.False(beforeClose);
            // Assert.Same requires the exception to hold the very object passed to OpenDatabase.
            Assert.Same(opener, Assert.IsType<DatabaseOpenException>(error).Opener);
            Assert.False(facade.Connected);
            Assert.False(facade.Closing);
        }
    }
}

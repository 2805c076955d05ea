/*
 * These tests check how ChromeBrowserCommandParser reads a callback Uri. The native scheme with
 * the registrationdone host gives RegistrationDone, with the rest of the path as its data. Another
 * scheme or host gives false, NotACommand and null data.
 */
using System;
using Evernote.UI.UIControllers;
using Xunit;

namespace Tests.UI
{
    public class RegistrationCallbackTests
    {
        // The registration page's callback names the new account, which the sign-in dialog
        // then signs in with.
        [Theory]
        [InlineData("native://registrationdone/new.user", true, ChromeBrowserCallbackCommand.RegistrationDone, "new.user")]
        [InlineData("https://registrationdone/new.user", false, ChromeBrowserCallbackCommand.NotACommand, null)]
        [InlineData("native://signup/new.user", false, ChromeBrowserCallbackCommand.NotACommand, null)]
        public void CallbackAddressGivesTheCommandAndItsData(string address, bool isCommand, ChromeBrowserCallbackCommand expected, string expectedData)
        {
            // Both out values are asserted even when the call returns false.
            ChromeBrowserCallbackCommand command;
            string data;

            Assert.Equal(isCommand, ChromeBrowserCommandParser.GetChromeBrowserCommand(new Uri(address), out command, out data));
            Assert.Equal(expected, command);
            Assert.Equal(expectedData, data);
        }
    }
}

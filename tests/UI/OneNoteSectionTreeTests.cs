using Evernote.UI.Entities;
using Xunit;

namespace Tests.UI
{
    public class OneNoteSectionTreeTests
    {
        // The import wizard's tree: checking a section group checks its sections (the ones the
        // wizard imports), and a group whose sections differ shows as mixed.
        [Fact]
        public void CheckingAGroupChecksItsSectionsAndOneUncheckedMakesItMixed()
        {
            var group = new Sections("g", "Projects");
            var plans = new Sections("s1", "Plans");
            var notes = new Sections("s2", "Notes");
            group.Children.Add(plans);
            group.Children.Add(notes);
            group.Initialize();

            group.IsChecked = true;
            Assert.True(plans.IsChecked == true && notes.IsChecked == true);

            notes.IsChecked = false;
            Assert.Null(group.IsChecked);
            Assert.True(plans.IsChecked);
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Evernote.Core.Managers;
using Evernote.UI.Controllers;
using Evernote.UI.Entities;
using Xunit;

namespace Tests.UI
{
    /// <summary>
    /// The built-in attributes the program ships beside itself (Attributes.xml), as the side panel
    /// shows them and as picking one narrows the query.
    /// </summary>
    [Collection("QueryDefinition")]
    public class AttributesFileTests
    {
        private static readonly XElement Root = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Attributes.xml"));

        [Fact]
        public void EachQueryIsOneAttributeOfTheQueryAndAppearsOnce()
        {
            string[] queries = Root.Descendants("item").Select(item => (string)item.Attribute("query")).Where(q => q != null).ToArray();

            // The query-to-name table takes each query once; a second one would empty the list.
            Assert.Equal(queries.Length, queries.Distinct().Count());
            foreach (string query in queries)
            {
                QueryDefinitionController.Instance.AssignFromQueryString(query, string.Empty);
                Assert.Equal(new[] { query }, QueryDefinition.Instance.IncludedAttributes.Select(t => t.tokenString).ToArray());
            }
        }

        [Fact]
        public void EachTitleHasItsStringAndEachGroupIsSingleOrMultipleChoice()
        {
            foreach (XElement item in Root.Descendants("item"))
            {
                string key = "Attribute" + ((string)item.Attribute("title")).Replace("-", string.Empty).Replace(" ", string.Empty).Replace(".", string.Empty);
                Assert.False(string.IsNullOrEmpty(Evernote.UI.Properties.Resources.ResourceManager.GetString(key)), key);

                // One mutually exclusive child makes its parent single-choice, so a group mixes none.
                var exclusive = item.Elements("item").Where(c => c.Attribute("query") != null)
                    .Select(c => AttributeManager.IsAttributeMutuallyExlusive((string)c.Attribute("query"))).Distinct();
                Assert.True(exclusive.Count() <= 1, (string)item.Attribute("title"));
            }
            Assert.True(AttributeManager.IsAttributeMutuallyExlusive("-created:week"));
            Assert.False(AttributeManager.IsAttributeMutuallyExlusive("resource:image/*"));
        }
    }
}

using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evernote.Core.ImportExport;
using Xunit;

namespace Tests.Core
{
    /// <summary>
    /// The OneNote import as the program runs it, against the stand-in application reading the
    /// folder the OneNoteFolder setting names (tests/App.config).
    /// </summary>
    public class OneNoteImportTests
    {
        // A page as OneNote publishes it: quoted-printable HTML, then its picture in base64.
        private const string Mht =
            "MIME-Version: 1.0\r\nContent-Type: multipart/related; boundary=\"----=_NextPart\"\r\n\r\n" +
            "------=_NextPart\r\nContent-Type: text/html; charset=\"utf-8\"\r\n\r\n" +
            "<html><body><p style=3D'margin:0in'>Plan for the =\r\nweek</p><img src=3D\"Plan_files/image001.png\"></body></html>\r\n\r\n" +
            "------=_NextPart\r\nContent-Location: file:///C:/Plan_files/image001.png\r\nContent-Transfer-Encoding: base64\r\nContent-Type: image/png\r\n\r\n" +
            "AAECAw==\r\n\r\n------=_NextPart--\r\n";

        [Fact]
        public void ChosenSectionsBecomePagesWithTheirHtmlAndPictures()
        {
            string section = Path.Combine(Path.GetFullPath("OneNote"), "Work", "Ideas");
            Directory.CreateDirectory(section);
            File.WriteAllText(Path.Combine(section, "Plan.mht"), Mht);
            try
            {
                var import = new OneNoteImport();
                var events = new List<string>();
                var pages = new List<Page>();
                double percent = 0;
                import.Started += () => events.Add("started");
                import.Finished += () => events.Add("finished");
                import.NewPage += (page, done) => { pages.Add(page); percent = done; };

                Assert.Equal("Work", import.NoteBooks["Work"]);
                var sections = import.GetSectionsXmlByNoteBookID("Work").ChildNodes.Cast<System.Xml.XmlNode>()
                    .Select(n => new Section(n.Attributes["ID"].Value, n.Attributes["name"].Value, "Work")).ToList();
                import.ImportSections(sections);

                Page plan = Assert.Single(pages);
                Assert.Equal(new[] { "started", "finished" }, events);
                Assert.Equal(100, percent, 3);
                Assert.Equal("Plan", plan.Title);
                Assert.Equal("Ideas", plan.Tag);
                Assert.Contains("Plan for the week", plan.HtmlText);
                Assert.Equal(new byte[] { 0, 1, 2, 3 }, plan.Resources["Plan_files/image001.png"].Bytes);
            }
            finally
            {
                Directory.Delete(Path.GetFullPath("OneNote"), true);
            }
        }
    }
}

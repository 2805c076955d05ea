using System;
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
            // Once a plug-in test has used Mono's System.Web, this domain's configuration system reads
            // machine.config alone; the import runs in a domain of its own that reads the tests' settings.
            var domain = AppDomain.CreateDomain("OneNote import", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                var importer = (Importer)domain.CreateInstanceAndUnwrap(typeof(Importer).Assembly.FullName, typeof(Importer).FullName);
                Outcome outcome = importer.Run();

                Assert.Equal("Work", outcome.NoteBook);
                Assert.Equal(1, outcome.Pages);
                Assert.Equal(new[] { "started", "finished" }, outcome.Events);
                Assert.Equal(100, outcome.Percent, 3);
                Assert.Equal("Plan", outcome.Title);
                Assert.Equal("Ideas", outcome.Tag);
                Assert.Contains("Plan for the week", outcome.HtmlText);
                Assert.Equal(new byte[] { 0, 1, 2, 3 }, outcome.Picture);
            }
            finally
            {
                AppDomain.Unload(domain);
                Directory.Delete(Path.GetFullPath("OneNote"), true);
            }
        }

        /// <summary>What the import reported, carried back from its domain.</summary>
        [Serializable]
        public class Outcome
        {
            public string NoteBook;
            public List<string> Events = new List<string>();
            public double Percent;
            public int Pages;
            public string Title, Tag, HtmlText;
            public byte[] Picture;
        }

        /// <summary>Runs the import of notebook "Work"'s sections in the domain it is created in.</summary>
        public class Importer : MarshalByRefObject
        {
            public Outcome Run()
            {
                var outcome = new Outcome();
                var import = new OneNoteImport();
                import.Started += () => outcome.Events.Add("started");
                import.Finished += () => outcome.Events.Add("finished");
                import.NewPage += (page, done) =>
                {
                    outcome.Pages++;
                    outcome.Percent = done;
                    outcome.Title = page.Title;
                    outcome.Tag = page.Tag;
                    outcome.HtmlText = page.HtmlText;
                    outcome.Picture = page.Resources["Plan_files/image001.png"].Bytes;
                };

                outcome.NoteBook = (string)import.NoteBooks["Work"];
                var sections = import.GetSectionsXmlByNoteBookID("Work").ChildNodes.Cast<System.Xml.XmlNode>()
                    .Select(n => new Section(n.Attributes["ID"].Value, n.Attributes["name"].Value, "Work")).ToList();
                import.ImportSections(sections);
                return outcome;
            }
        }
    }
}

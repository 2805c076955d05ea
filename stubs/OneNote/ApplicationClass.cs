// Stand-in for the notebook application's COM class (OneNote is a host program, not rebuilt here).
// It is compiled into Evernote.Core and answers from a folder instead of a running application:
// the "OneNoteFolder" application setting names it (default: "OneNote Notebooks" in My Documents).
// Layout: <folder>/<notebook>/<section>/<page>.mht; ids are paths relative to the folder.
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Evernote.Core.ImportExport.OneNoteSupport
{
    public class ApplicationClass : IApplication
    {
        private static readonly XNamespace One = "http://schemas.microsoft.com/office/onenote/2007/onenote";
        private readonly string _root;

        public ApplicationClass()
        {
            _root = ConfigurationManager.AppSettings["OneNoteFolder"]
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "OneNote Notebooks");
        }

        public void GetHierarchy(string bstrStartNodeID, HierarchyScope hsScope, out string pbstrHierarchyXmlOut)
        {
            XElement result;
            switch (hsScope)
            {
                case HierarchyScope.hsNotebooks:
                    result = new XElement(One + "Notebooks",
                        Directory.GetDirectories(_root).Select(d => Node("Notebook", d)));
                    break;
                case HierarchyScope.hsSections:
                    result = Node("Notebook", FullPath(bstrStartNodeID));
                    result.Add(Directory.GetDirectories(FullPath(bstrStartNodeID)).Select(d => Node("Section", d)));
                    break;
                case HierarchyScope.hsPages:
                    result = Node("Section", FullPath(bstrStartNodeID));
                    result.Add(Directory.GetFiles(FullPath(bstrStartNodeID), "*.mht").Select(f => Page(f)));
                    break;
                // Only the notebooks, sections and pages scopes are answered in this stub; OneNote
                // also answers other scopes such as hsSelf and hsChildren, which throw here.
                default:
                    throw new NotSupportedException(hsScope.ToString());
            }
            result.Add(new XAttribute(XNamespace.Xmlns + "one", One));
            pbstrHierarchyXmlOut = result.ToString();
        }

        public void GetPageContent(string bstrPageID, out string pbstrPageXmlOut, PageInfo pageInfoToExport)
        {
            // Page content here is only the page's name, ID, dates and an empty Title element, and
            // pageInfoToExport is ignored, unlike OneNote, which returns the page's full content
            // XML.
            var page = Page(FullPath(bstrPageID));
            page.Add(new XAttribute(XNamespace.Xmlns + "one", One), new XElement(One + "Title"));
            pbstrPageXmlOut = page.ToString();
        }

        public void Publish(string bstrHierarchyID, string bstrTargetFilePath, PublishFormat pfPublishFormat, string bstrCLSIDofExporter)
        {
            // Only MHTML is published here, and bstrCLSIDofExporter is ignored; OneNote publishes
            // other formats too.
            if (pfPublishFormat != PublishFormat.pfMHTML)
                throw new NotSupportedException(pfPublishFormat.ToString());
            File.Copy(FullPath(bstrHierarchyID), bstrTargetFilePath, true);
        }

        private XElement Node(string kind, string path)
        {
            return new XElement(One + kind, new XAttribute("name", Path.GetFileName(path)), new XAttribute("ID", Id(path)));
        }

        private XElement Page(string path)
        {
            var page = Node("Page", path);
            page.SetAttributeValue("name", Path.GetFileNameWithoutExtension(path));
            page.Add(new XAttribute("dateTime", File.GetCreationTime(path).ToString("s")),
                new XAttribute("lastModifiedTime", File.GetLastWriteTime(path).ToString("s")));
            return page;
        }

        private string Id(string path)
        {
            return path.Substring(_root.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        private string FullPath(string id)
        {
            return Path.Combine(_root, id ?? string.Empty);
        }
    }
}

/*
 * One section to import: its hierarchy ID, its name (which becomes the page tag) and its notebook
 * name.
 */
namespace Evernote.Core.ImportExport
{
	public class Section
	{
		public string SectionID { get; private set; }
		public string SectionName { get; private set; }
		public string Notebook { get; private set; }

		public Section(string sectionID, string sectionName, string notebook)
		{
			SectionID = sectionID;
			SectionName = sectionName;
			Notebook = notebook;
		}
	}
}

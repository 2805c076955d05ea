/*
 * Holds one imported page: title, notebook, tag, author, dates, HTML and a lazily created map of
 * images keyed by src. The full constructor trims its strings, so a null title, notebook, tag or
 * author throws NullReferenceException. SubjectDate copies the creation date.
 */
using System;
using System.Collections.Generic;

namespace Evernote.Core.ImportExport
{
	public class Page
	{
		public string Title { get; private set; }
		public string Tag { get; private set; }

		public string Notebook { get; private set; }

		public string HtmlText { get; set; }

		public string Author { get; private set; }

		public DateTime CreateDate { get; private set; }
		public DateTime ModificationDate { get; private set; }
		public DateTime SubjectDate { get; private set; }


		private Dictionary<string, ResourceImage> _resource;
		public Dictionary<string, ResourceImage> Resources
		{
			get
			{
				if (_resource == null)
				{
					_resource = new Dictionary<string, ResourceImage>();
				}
				return _resource;
			}
		}

		public Page()
		{
			
		}

		public Page(string title, DateTime createDate, DateTime modificationDate, string noteBook, string tag, string author)
		{
			Title = title.Trim();
			CreateDate = createDate;
			ModificationDate = modificationDate;
			SubjectDate = createDate;
			Notebook = noteBook.Trim();
			Tag = tag.Trim();
			Author = author.Trim();
		}
	}
}

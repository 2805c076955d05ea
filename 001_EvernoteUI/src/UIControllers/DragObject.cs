/*
 * Carries one drag operation's data: a guid string, HTML package data, HTML text, the note
 * involved and a DragTypes value, all filled by the constructor.
 */
using System;
using Evernote.Core.Entities;

namespace Evernote.UI.UIControllers
{
	public class DragObject
	{
		public string Guid;
		public HtmlPackageData Data;
		public string Html;
		public Note Note;
		public DragTypes DragType;

		public DragObject(string guid, HtmlPackageData data, string html, Note note, DragTypes dragType)
		{
			this.Guid = guid;
			this.Data = data;
			this.Html = html;
			this.Note = note;
			this.DragType = dragType;
		}

		public enum DragTypes
		{
			Default,
			UnselectedCrypted
		}
	}
}

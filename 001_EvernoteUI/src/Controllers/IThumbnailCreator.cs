/*
 * Declares a rendering contract. Content is loaded either from a Note, optionally with a
 * dispatcher priority, or from HTML tagged with an integer id. Success or failure of an HTML load
 * is signalled through two parameterless events. The result is read back as an Image, drawn into a
 * caller-supplied Metafile at a given width and height, or measured through its size and bounds.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Drawing.Imaging;
using System.Windows.Threading;
using Evernote.Common;
using Evernote.Core.Entities;
using Evernote.UI.UIControllers;

namespace Evernote.UI.Controllers
{
	public interface IThumbnailCreator
	{
		event Action HtmlLoaded;

		event Action HtmlLoadFailed;

		Image GetBitMap(ThumbnailArgs args);

		void GetEmf(Metafile metafile, int width, int height);

		System.Drawing.Size GetSize();

		void LoadHTML(int uid, string s);

		double Width { get; set; }

		double Height { get; set; }

		void FitParent();

		void LoadNote(Note note);

		void LoadNote(Note note, DispatcherPriority priority);

		Note CurrentNote { get; }

		NoteContentEditorType NoteContentEditorType { get; }
        
		void SizeTo(int width, int height);

		bool IsInkCreator { get; }

		IntPtr Handle { get; }

		object Args { get; set; }

		Rect GetBounds();

	}
}

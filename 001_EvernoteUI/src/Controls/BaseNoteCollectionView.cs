/*
 * Wraps a list in a WPF collection view and exposes it back as a typed list of notes.
 */
using System.Collections.Generic;
using System.Collections;
using System.Windows.Data;
using Evernote.Core.Entities;

namespace Evernote.UI.Controls
{
	public class BaseNoteCollectionView : ListCollectionView
	{
		readonly List<Note> _notes;
		public List<Note> Notes
		{
			get
			{
				return this._notes;
			}
		}
		public BaseNoteCollectionView( IList list )
			: base( list )
		{
			// The list passed in must be a List<Note>; any other IList makes this cast throw.
			this._notes = (List<Note>)list;
		}
	}
}

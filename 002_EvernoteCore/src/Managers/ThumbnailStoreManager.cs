/*
 * Stores thumbnail byte arrays keyed by id and type in a haystack file next to the database. The
 * file is opened and closed through the facade's database open and close events; the other methods
 * forward directly to the wrapper.
 */
using System;
using Evernote.Core.NativeObjects;

namespace Evernote.Core.Managers
{
	public class ThumbnailStoreManager : BaseManager
	{
		private readonly HaystackWrapper _haystack;

		public ThumbnailStoreManager(Facade facade)
			: base(facade)
		{
			_haystack = new HaystackWrapper();
            facade.OnAfterDatabaseOpen += new Action(Facade_OnAfterDatabaseOpen);
            facade.OnAfterDatabaseClose += new Action(Facade_OnAfterDatabaseClose);
		}

		private void Facade_OnAfterDatabaseOpen()
		{
			// For a database at notes.db the thumbnails file is notes.db.thumbnails.
			_haystack.Open(Facade.CurrentENBase.DbPath + ".thumbnails" );
		}

		private void Facade_OnAfterDatabaseClose()
		{
			_haystack.Close();
		}

		public bool AddThumbnail(int id, int type, byte[] data)
		{
			return _haystack.Add(id, type, data);
		}

		public byte[] GetThumbnail(int id, int type)
		{
			return _haystack.Get(id, type);
		}

		public bool DeleteThumbnail(int id, int type)
		{
			return _haystack.Del(id, type);
		}

		public override void Dispose()
		{
			if (_disposed)
			{
				return;  
			}

            _haystack.Dispose();
			base.Dispose();
		}
	}
}

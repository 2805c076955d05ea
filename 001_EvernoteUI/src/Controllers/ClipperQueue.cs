/*
 * Holds clipped content waiting to become notes in a process-wide singleton FIFO queue of ClipItem
 * objects, guarded by a lock so producers and consumers may run on different threads. Enqueue
 * raises NewClip while still holding the lock, so subscribers run on the enqueuing thread and
 * other queue calls wait until they return. There are three kinds of ClipItem: browser clips wrap
 * an HtmlPackageData built from bytes or a string, screen clips hold raw image bytes, and
 * clipboard clips capture the clipboard on the main window's dispatcher and then answer through a
 * read-only IDataObject.
 */
using System;
using System.Collections.Generic;
using Evernote.Common.Logging;
using Evernote.Core.Entities;
using Evernote.Core.Helpers;
using System.Windows;
using Evernote.UI.UIControllers;
using System.Linq;

namespace Evernote.UI.Controllers
{
	// this queue will be used to store items copied by the clipper.  Will allow for easy addition of multiple notes
	public class ClipQueue
	{
		private static object _instanceSync = new object();
		private static ClipQueue _instance;

		public static ClipQueue Instance
		{
			get
			{
				// Double-checked locking: the outer test skips the lock once the instance exists,
				// and the inner test stops two threads that both saw null from creating two
				// instances.
				if (_instance == null)
				{
					lock (_instanceSync)
					{
						if (_instance == null)
							_instance = new ClipQueue();
					}
				}
				return _instance;
			}
		}

		private Queue<ClipItem> _clips;
		private object _queueSync = new object();

		/// <summary>
		/// Protected, so outside code reaches the queue only through Instance.
		/// </summary>
		protected ClipQueue()
		{
			_clips = new Queue<ClipItem>();
		}

		public event Action<ClipItem> NewClip;

		public void Clear()
		{
			lock (_queueSync)
				_clips.Clear();
		}

		public void Enqueue(ClipItem item)
		{
			lock (_queueSync)
			{
				_clips.Enqueue(item);
				// The lock is reentrant, so a NewClip handler can call Dequeue on the same thread
				// without blocking.
				if (NewClip != null)
					NewClip(item);
			}
		}

		public ClipItem Dequeue()
		{
			ClipItem item;
			lock (_queueSync)
				item = _clips.Count == 0 ? null : _clips.Dequeue();
			return item;
		}
	}

	// Contents are set to an HtmlPackageData object, image bytes or a clipboard data object
	public abstract class ClipItem
	{
		public Object Contents { get; protected set; }
		public string Title { get; protected set; }

		protected ClipItem() { }

		public virtual bool IsBrowserItem { get { return false; } }
		public virtual bool IsScreenItem { get { return false; } }
		public virtual bool IsClipboardItem { get { return false; } }
	}

	public class BrowserClipItem : ClipItem
	{
		public BrowserClipItem(byte[] contents) : this(contents, null)
		{
		}

		public BrowserClipItem(string contents) : this(contents, null)
		{
		}

		public BrowserClipItem(byte[] contents, string title)
		{
			var data = new HtmlPackageData(contents);
			Contents = data;
			// An explicit title wins; a null title falls back to the title taken from the HTML
			// package.
			Title = title ?? data.Title;
		}

		public BrowserClipItem(string contents, string title)
		{
			var data = new HtmlPackageData(contents);
			Contents = data;
			Title = title ?? data.Title;
		}

		#region Overrides of ClipItem
		public override bool IsBrowserItem{get{return true;}}
		#endregion
	}

	public class ScreenClipItem : ClipItem
	{
		public ScreenClipItem(byte[] imageContents) : this(imageContents, null)
		{
		}

		public ScreenClipItem(byte[] imageContents, string title)
		{
			Contents = imageContents;
			// There is no fallback here, so Title stays null when none is passed.
			Title = title;
		}
		public override bool IsScreenItem { get { return true; } }
	}


	public class ClipboardClipItem : ClipItem, IDataObject
	{
		/// <summary>
		/// Maps format names to the payloads captured at construction; it stays null when the
		/// clipboard was empty or reading it failed.
		/// </summary>
		Dictionary<string, object> _dataObjects;

		public ClipboardClipItem() 
		{
			SetDataObject();
		}

		private void SetDataObject()
		{
			try
			{
				// WPF clipboard access needs the UI thread, so the read is marshalled to the main
				// window's dispatcher; Contents receives the clipboard object it returns, and the
				// dumped formats go to _dataObjects.
				RetAction<IDataObject> retAction = InternalSetDataObject;
				Contents = SafelyInvoker.Invoke(BaseController.GetMainWindow().Dispatcher, retAction);
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		private IDataObject InternalSetDataObject()
		{
			IDataObject dataObject = null;
			try
			{
				dataObject = Clipboard.GetDataObject();
				if (dataObject == null)
					return null;
				// The IDataObject members below answer from this dictionary, not from the live
				// clipboard.
				_dataObjects = NoteDragDropController.DumpClipboardForNote(dataObject);
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
			return dataObject;
		}

		public IDataObject GetDataObject()
		{
			RetAction<IDataObject> retAction = InternalGetDataObject;
			// The dispatcher call returns this item itself, so callers read the captured formats.
			return (IDataObject)SafelyInvoker.Invoke(BaseController.GetMainWindow().Dispatcher, retAction);
		}

		private IDataObject InternalGetDataObject()
		{
			return this;
		}

		#region Overrides of ClipItem
		public override bool IsClipboardItem{get{return true;}}
		#endregion

		#region Implementation of IDataObject
		public object GetData(string format)
		{
			object value;
			_dataObjects.TryGetValue(format, out value);
			return value;
		}

		public object GetData(Type format)
		{
			// A Type is matched by its full name, so typeof(string) looks up "System.String".
			return GetData(format.ToString());
		}

		public object GetData(string format, bool autoConvert)
		{
			// autoConvert is ignored, so only exact format names match.
			return GetData(format);
		}

		public bool GetDataPresent(string format)
		{
			return _dataObjects.ContainsKey(format);
		}

		public bool GetDataPresent(Type format)
		{
			return GetDataPresent(format.ToString());
		}

		public bool GetDataPresent(string format, bool autoConvert)
		{
			return GetDataPresent(format);
		}

		public string[] GetFormats()
		{
			return _dataObjects.Keys.ToArray();
		}

		public string[] GetFormats(bool autoConvert)
		{
			return GetFormats();
		}

		public void SetData(object data)
		{
			// The item is read-only: every SetData overload throws NotSupportedException.
			throw new NotSupportedException();
		}

		public void SetData(string format, object data)
		{
			throw new NotSupportedException();
		}

		public void SetData(Type format, object data)
		{
			throw new NotSupportedException();
		}

		public void SetData(string format, object data, bool autoConvert)
		{
			throw new NotSupportedException();
		}
		#endregion
	}


}

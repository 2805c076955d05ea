/*
 * Reads notes from the native store behind CurrentENBase into Note objects, converts between
 * stored ENML and editor HTML, writes edited fields back inside a transaction, and also creates,
 * deletes, searches and bulk-loads notes. Loading goes through LoadNote: it reads one NoteInfo
 * record via LoadNoteInfoData, then tags, content type, resources and recognition status, and for
 * NoteLoad.Full builds HtmlContent through an ENConverter whose media callbacks map references to
 * the note's resources. Writing goes through UpdateNote: it converts HtmlContent back to ENML,
 * queues resources no longer referenced for deletion, and pushes each field flagged in NoteChanges
 * through the transaction. After commit, a Committed handler bulk-reloads title, size and sync
 * data for the transaction's updated notes. The converter callbacks share state kept on the note:
 * ResourceIndexer counters, the converter's ActualResources list, and note.Tag holding the current
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evernote.Core.Entities;
using Evernote.Core.NativeObjects;
using Evernote.Common.Logging;
using Evernote.Core.Helpers;

namespace Evernote.Core.Managers
{
	/// <summary>
	/// Other managers (tags, resources, transactions) are reached through Facade, and every store
	/// call goes through CurrentENBase from the base class.
	/// </summary>
	public class NoteManager : BaseManager
	{
		/// <summary>
		/// Number of uids sent to the store per LoadNotesInfo call in BulkLoadNotes; for example,
		/// 120000 uids are read in chunks of 50000, 50000 and 20000.
		/// </summary>
		private const int BulkCopyBuffer = 50000;
		/// <summary>
		/// {0} receives the resource url computed in enConverter_PdfMedia, and the formatted string
		/// replaces the converter's button markup.
		/// </summary>
		public const string PdfButtonPattern = "<img src=\"{0}\">";
		public const string AttachmentButtonPattern = "<img src=\"{0}\">";
		/// <summary>
		/// Assigned to Content, not HtmlContent, for notes created with isInkNote, so creation
		/// starts from this ENML body directly.
		/// </summary>
		private const string InkNoteContent = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<!DOCTYPE en-note SYSTEM \"http://xml.evernote.com/pub/enml2.dtd\">\n<en-note><en-media type=\"application/vnd.evernote.ink\" hash=\"d41d8cd98f00b204e9800998ecf8427e\"/></en-note>";
		/// <summary>
		/// Created once on the store and reused by SearchNotes, which resets its query on each
		/// call; released in Dispose.
		/// </summary>
		private readonly NoteFilter _noteFilter;
		/// <summary>
		/// Read by OnGetFontSizeAction while HTML is converted to ENML in UpdateNote.
		/// </summary>
		public FontSizes FontSizes { get; set; }

		public NoteManager(Facade facade)
			: base(facade)
		{
			_noteFilter = new NoteFilter(CurrentENBase);
		}

		/// <summary>
		/// The move is written through the caller's transaction, so it takes effect only when that
		/// transaction commits.
		/// </summary>
		public bool SetNoteNotebook(AutoTran tran, int uid, int notebookId)
		{
			return CurrentENBase.SetNoteNotebook(tran, uid, notebookId);
		}

		public override void Dispose()
		{
			_noteFilter.Dispose();
			base.Dispose();
		}

		#region GetNotes

		/// <summary>
		/// Each getter in this region returns whatever id array the native call fills through its
		/// out parameter.
		/// </summary>
		public int[] GetActiveNotes()
		{
			int[] ids;
			CurrentENBase.GetActiveNotes(out ids);
			return ids;
		}

		public int[] GetDraftNotes()
		{
			int[] ids;
			CurrentENBase.GetDraftNotes(out ids);
			return ids;
		}

		public int[] GetHistoryNotes()
		{
			int[] ids;
			CurrentENBase.GetHistoryNotes(out ids);
			return ids;
		}

		public int[] GetDeletedNotes()
		{
			int[] ids;
			CurrentENBase.GetDeletedNotes(out ids);
			return ids;
		}

		public int[] GetNoteBookNotes(int uid)
		{
			int[] ids;
			CurrentENBase.GetNoteBookNotes(uid, out ids);
			return ids;
		}

		public int[] GetAllNotes()
		{
			int[] ids;
			CurrentENBase.GetNotes(out ids);
			return ids;
		}

		#endregion

		#region LoadNotes

		/// <summary>
		/// Wraps each uid in a new Note and delegates to the list overload, which loads the notes
		/// one at a time.
		/// </summary>
		[Obsolete("Use bulk load notes")]
		public List<Note> LoadNotes(int[] notes, NoteLoad fieldsToLoad)
		{
			List<Note> noteObjects = new List<Note>(notes.Length);
			foreach (int uid in notes)
			{
				noteObjects.Add(new Note(uid));
			}

			return LoadNotes(noteObjects, fieldsToLoad);
		}

		/// <summary>
		/// Fills the given notes in place and returns the same list. LoadNote catches its own
		/// errors, so a failing note does not stop the loop. Null entries are skipped by LoadNote.
		/// Null input returns null, and so does any exception caught here.
		/// </summary>
		[Obsolete("Use bulk load notes")]
		public List<Note> LoadNotes(List<Note> notes, NoteLoad fieldsToLoad)
		{
			if (notes == null)
			{
				return null;
			}
			try
			{
				foreach (Note note in notes)
				{
					LoadNote(note, fieldsToLoad);
				}

				return notes;
			}
			catch (Exception e)
			{
				Logger.Instance.Error(e);
			}
			return null;
		}

		public Note LoadNote(int uid, NoteLoad fieldsToLoad)
		{
			Note note = new Note(uid);
			LoadNote(note, fieldsToLoad);
			return note;
		}

		/// <summary>
		/// The transaction is cast to AutoTran, so passing any other Transaction type throws
		/// InvalidCastException.
		/// </summary>
		public bool RestoreNote(Transaction tran, int uid)
		{
			return CurrentENBase.RestoreNote((AutoTran)tran, uid);
		}

		public int GetNoteResourcesCount(int uid)
		{
			return CurrentENBase.GetNoteResourcesCount(uid);
		}

		/// <summary>
		/// Always reads the NoteInfo record as well; BulkLoadNotes uses the four-argument overload
		/// to skip that step.
		/// </summary>
		public void LoadNote(Note note, NoteLoad fieldsToLoad, ResourceLoad resourceLoad)
		{
			LoadNote(note, fieldsToLoad, resourceLoad, true);
		}

		/// <summary>
		/// Does nothing for a null note or NoteLoad.None. The NoteInfo fields are read first, then
		/// tags, content type, resources and recognition status, and for Full the HTML is built
		/// last because it needs content and resources. LoadedFields is replaced, not merged, with
		/// fieldsToLoad. Exceptions are logged, not rethrown.
		/// </summary>
		public void LoadNote(Note note, NoteLoad fieldsToLoad, ResourceLoad resourceLoad, bool loadNoteInfoData)
		{
			try
			{
				if (note == null || fieldsToLoad == NoteLoad.None)
				{
					return;
				}
				int noteUid = note.Uid;

				if (loadNoteInfoData)
					LoadNoteInfoData(note, fieldsToLoad, noteUid);

				// AllowLoad skips tags already loaded unless Full is requested. Any tags added
				// from TagsInfo by LoadNoteInfoData are cleared and rebuilt here from the store's
				// tag ids.
				if (AllowLoad(note, fieldsToLoad, NoteLoad.Tags))
				{
					int[] tags;
					CurrentENBase.GetNoteTags(noteUid, out tags);
					note.Tags.Clear();
					note.Tags.AddRange(this.Facade.TagManager.GetCachedTags(tags));
				}

				// Unlike tags, content type is read again every time it is requested, whatever
				// LoadedFields says.
				if ((fieldsToLoad & NoteLoad.ContentType) == NoteLoad.ContentType)
				{
					note.ContentType = this.Facade.CurrentENBase.GetNoteContentType(note.Uid);
				}

				if (AllowLoad(note, fieldsToLoad, NoteLoad.Resources) ||
					AllowLoad(note, fieldsToLoad, NoteLoad.FullResources))
				{
					// Resource ids are fetched whenever either resource flag is allowed, but only
					// FullResources replaces the note's Resources list. With plain Resources,
					// recognition status is recomputed over the list the note already holds.
					int[] ids = this.Facade.ResourceManager.GetNoteResourceItems(noteUid);
					if (AllowLoad(note, fieldsToLoad, NoteLoad.FullResources))
					{
						note.Resources.Clear();
						note.Resources.AddRange(this.Facade.ResourceManager.LoadResources(ids, resourceLoad));
					}

					SetRecoStatus(note);
				}

				if ((fieldsToLoad & NoteLoad.RecoStatus) == NoteLoad.RecoStatus)
				{
					// The stored status is assigned first and SetRecoStatus then ORs the
					// resource-derived flag onto it. Reversing the order would let the assignment
					// wipe that flag.
					note.NoteRecoStatus = CurrentENBase.GetNoteRecoStatus(noteUid);
					SetRecoStatus(note);
				}
				// Compared for equality, so only a request of exactly NoteLoad.Full builds HTML,
				// not any value that merely contains some of its bits.
				if (fieldsToLoad == NoteLoad.Full)
				{
					CreateHtmlContent(note);
				}
				// For example, a note loaded with Title and then with Tags ends with LoadedFields
				// equal to Tags only, so a later AllowLoad check for Title passes again.
				note.LoadedFields = fieldsToLoad;
			}
			catch (Exception e)
			{
				Logger.Instance.Error(e);
			}
			finally
			{
				// Runs even after a failure, so loading never leaves the note flagged as edited.
				if (note != null) { note.NoteChanges = NoteChanges.None; }
			}
		}

		/// <summary>
		/// Scans non-deleted PDF and image resources. A PDF qualifies if the store has an
		/// alternative resource for it, and an image qualifies if its recognition text is
		/// non-empty. The first one that does not qualify sets ObjTypeDisallowRecData and stops the
		/// scan. For example, an image with recognition text followed by a PDF without an
		/// alternative gives Disallow. With no PDF or image the status stays None and nothing is
		/// added. The result is ORed in, so earlier bits are never cleared.
		/// </summary>
		private void SetRecoStatus(Note note)
		{
			try
			{
				if (note.Resources != null && note.Resources.Count > 0)
				{
					RecoStatus recoDataAllowedStatus = RecoStatus.None;
					foreach (Resource resource in note.Resources)
					{
						if (!resource.IsDeleted)
						{
							if (resource.IsPdf() || resource.IsImage())
							{
								if ((resource.IsPdf() && CurrentENBase.HasAlternativeResource(resource.Uid)) ||
									(resource.IsImage() && !String.IsNullOrEmpty(CurrentENBase.GetResourceRecognition(resource.Uid))))
								{
									recoDataAllowedStatus = RecoStatus.ObjTypeAllowRecData;
								}
								else
								{
									recoDataAllowedStatus = RecoStatus.ObjTypeDisallowRecData;
									break;
								}
							}
						}
					}
					if (recoDataAllowedStatus != RecoStatus.None)
					{
						//if object(s) allows recognitionData -> set status
						note.NoteRecoStatus |= recoDataAllowedStatus;
					}
				}
			}
			catch (Exception e)
			{
				Logger.Instance.Error(e);
			}

		}

		/// <summary>
		/// Store flags are derived from the request: content when Content or Full is asked, tags
		/// when TagsInfo or Full is asked. One LoadNoteInfo call then fills the note. Only content,
		/// tags and title depend on fieldsToLoad; every other field is copied on each call.
		/// </summary>
		private void LoadNoteInfoData(Note note, NoteLoad fieldsToLoad, int uid)
		{
			var flags = Evernote.Core.NativeObjects.ENBase.NoteLoaderLoadFlags.Default;
			if ((fieldsToLoad & NoteLoad.Content) == NoteLoad.Content || fieldsToLoad == NoteLoad.Full)
				flags |= Evernote.Core.NativeObjects.ENBase.NoteLoaderLoadFlags.LoadContent;
			if ((fieldsToLoad & NoteLoad.TagsInfo) == NoteLoad.TagsInfo || fieldsToLoad == NoteLoad.Full)
				flags |= Evernote.Core.NativeObjects.ENBase.NoteLoaderLoadFlags.LoadTags;
			NoteInfo noteInfo;
			CurrentENBase.LoadNoteInfo(uid, out noteInfo, flags);

			if ((flags & Evernote.Core.NativeObjects.ENBase.NoteLoaderLoadFlags.LoadContent) == Evernote.Core.NativeObjects.ENBase.NoteLoaderLoadFlags.LoadContent)
				note.Content = noteInfo.Content;

			note.NotebookID = noteInfo.NotebookUID;
			if ((fieldsToLoad & NoteLoad.Title) == NoteLoad.Title)
			{
				try
				{
					// EndEdit sits in finally so the edit bracket is closed even if the Title
					// setter throws.
					note.BeginEdit();
					note.Title = noteInfo.Title;
				}
				finally
				{
					note.EndEdit();
				}
			}
			note.Author = noteInfo.Author;
			note.DateCreated = noteInfo.DateCreated;
			note.DateUpdated = noteInfo.DateUpdated;
			// DateTime.MinValue is treated as no stored update date, and the note's
			// OnBindingDateUpdated is invoked in that case.
			if (note.DateUpdated == DateTime.MinValue)
				note.OnBindingDateUpdated();
			note.DueDate = noteInfo.DueDate;
			note.Source = noteInfo.Source;
			note.SourceApp = noteInfo.SourceApp;
			note.SourceURL = noteInfo.SourceURL;
			note.Altitude = noteInfo.Altitude;
			note.Latitude = noteInfo.Latitude;
			note.Longitude = noteInfo.Longitude;
			note.Size = noteInfo.NoteSize;
			note.SyncRequired = noteInfo.SyncRequired;
			note.IsDeletedNote = noteInfo.Deleted;
			note.GeoCountry = noteInfo.GeoCountry;
			note.GeoAdminLevel1 = noteInfo.GeoAdminLevel1;
			note.GeoAdminLevel2 = noteInfo.GeoAdminLevel2;
			note.GeoAdminLevel3 = noteInfo.GeoAdminLevel3;

			if ((flags & Evernote.Core.NativeObjects.ENBase.NoteLoaderLoadFlags.LoadTags) == Evernote.Core.NativeObjects.ENBase.NoteLoaderLoadFlags.LoadTags)
			{
				GetNoteInfoTags(note, noteInfo);
			}
		}

		/// <summary>
		/// NoteInfo.Tags holds comma-separated tag names; for example "work, home" becomes "work"
		/// and "home" after trimming. Null or empty input adds nothing. Names are appended without
		/// clearing the list first, and an empty name from ",," is passed on as is.
		/// </summary>
		private void GetNoteInfoTags(Note note, NoteInfo noteInfo)
		{
			if (!string.IsNullOrEmpty(noteInfo.Tags))
			{
				string[] temp = noteInfo.Tags.Split(new char[] { ',' });
				string[] tags = temp.Select(s => s.Trim()).ToArray();
				if (tags.Length > 0)
				{
					note.Tags.AddRange(Facade.TagManager.GetCachedTags(tags));
				}
			}
		}

		/// <summary>
		/// Uses ResourceLoad.DefaultFields for any resources loaded.
		/// </summary>
		public void LoadNote(Note note, NoteLoad fieldsToLoad)
		{
			LoadNote(note, fieldsToLoad, ResourceLoad.DefaultFields);
		}

		/// <summary>
		/// Loads content if it is null and returns early if it is still empty. It loads full
		/// resources only when the note has none. The LoadNote calls made here never pass Full, so
		/// they do not lead back into this method. Each load replaces LoadedFields with the flags
		/// it was given.
		/// </summary>
		public void CreateHtmlContent(Note note)
		{
			if (note.Content == null)
			{
				LoadNote(note, NoteLoad.Content);
				if (string.IsNullOrEmpty(note.Content))
					return;
			}

			if (note.Resources == null || note.Resources.Count == 0)
			{
				LoadNote(
					note,
					NoteLoad.FullResources,
					ResourceLoad.DefaultFields);
			}

			// A note whose Content is an empty string rather than null gets here and has its HTML
			// cleared.
			if (String.IsNullOrEmpty(note.Content))
			{
				note.HtmlContent = null;
				return;
			}

			using (ENConverter enConverter = new ENConverter())
			{
				enConverter.Note = note;
				// Cleared before each conversion so the per-resource occurrence counters that the
				// media callbacks read and advance start afresh.
				note.ResourceIndexer.Clear();
				enConverter.ImageMedia += enConverter_ImageMedia;
				enConverter.AudioMedia += enConverter_AudioMedia;
				enConverter.PdfMedia += enConverter_PdfMedia;
				enConverter.CryptedContent += enConverter_CryptedContent;
				note.HtmlContent = enConverter.ConvertEnmlToHtml(note.Content);
			}
		}

		/// <summary>
		/// Maps a PDF reference to a note resource. When building an HTML package, the plain
		/// resource url is used. Otherwise the resource's current occurrence index is taken from
		/// ResourceIndexer and then advanced, so the same PDF embedded twice gets consecutive
		/// indexes in its url. If no resource matches, url and button are left as the converter
		/// passed them. Exceptions are logged.
		/// </summary>
		public void enConverter_PdfMedia(ref string url, ref string button, Note note, ENConverter converter)
		{
			try
			{
				string originalUrl = url;
				Resource resource = FindResourceByUrlOrHash(note, originalUrl, converter);
				if (resource != null)
				{
					int resourceUid = resource.Uid;
					if (converter != null && converter.Type == ConversionType.HtmlPackageCreation)
					{
						url = Resource.GetResourceUrl(resource);
					}
					else
					{
						resource.HtmlResourceIndex = note.ResourceIndexer.GetResourceIndex(resourceUid);
						note.ResourceIndexer.IncreaseIndex(resourceUid);
						url = Resource.GetResourceUrl(resource, resource.HtmlResourceIndex, 0);
					}
					button = String.Format(PdfButtonPattern, url);
				}
			}
			catch (Exception e)
			{ Logger.Instance.Error(e); }
		}

		/// <summary>
		/// Same mapping as for PDFs, but the url is built without the extra 0 argument and the
		/// button uses AttachmentButtonPattern.
		/// </summary>
		public void enConverter_AudioMedia(ref string url, ref string button, Note note, ENConverter converter)
		{
			try
			{
				string originalUrl = url;
				Resource resource = FindResourceByUrlOrHash(note, originalUrl, converter);
				if (resource != null)
				{
					int resourceUid = resource.Uid;
					if (converter != null && converter.Type == ConversionType.HtmlPackageCreation)
					{
						url = Resource.GetResourceUrl(resource);
					}
					else
					{
						resource.HtmlResourceIndex = note.ResourceIndexer.GetResourceIndex(resourceUid);
						note.ResourceIndexer.IncreaseIndex(resourceUid);
						url = Resource.GetResourceUrl(resource, resource.HtmlResourceIndex);
					}
					button = String.Format(AttachmentButtonPattern, url);
				}
			}
			catch (Exception e)
			{ Logger.Instance.Error(e); }
		}

		/// <summary>
		/// The converter passes the image hash by ref, and it is replaced with the resource url.
		/// Width is never changed. In package mode the method returns before touching
		/// ResourceIndexer.
		/// </summary>
		public void enConverter_ImageMedia(ref string hash, ref int width, Note note, ENConverter converter)
		{
			try
			{
				if (note.Resources != null)
				{
					string originalHash = hash;
					Resource resource = FindResourceByUrlOrHash(note, originalHash, converter);
					if (resource != null)
					{
						if (converter != null && converter.Type == ConversionType.HtmlPackageCreation)
						{
							hash = Resource.GetResourceUrl(resource);
							return;
						}

						//set some required Uid & Index for proper work of resource-href for author...
						int resourceUid = resource.Uid;
						resource.HtmlResourceIndex = note.ResourceIndexer.GetResourceIndex(resourceUid);
						note.ResourceIndexer.IncreaseIndex(resourceUid);
						hash = Resource.GetResourceUrl(resource, resource.HtmlResourceIndex);
					}
				}
			}
			catch (Exception e)
			{ Logger.Instance.Error(e); }
		}

		/// <summary>
		/// Lookup order: first the HtmlPackageData attached as converter.Tag, by exact key and then
		/// with leading slashes trimmed, so "/abc" falls back to "abc". Next, if the text parses to
		/// a non-zero resource id, the resource whose url equals it. Last, a resource whose
		/// DisplayName matches ignoring case. Returns null when none matches.
		/// </summary>
		private Resource FindResourceByUrlOrHash(Note note, string hash, ENConverter converter)
		{
			Resource resource = null;
			HtmlPackageData htmlPackageData = null;
			if (converter != null && converter.Tag is HtmlPackageData)
				htmlPackageData = (HtmlPackageData)converter.Tag;
			if (htmlPackageData != null && htmlPackageData.Resources!=null && htmlPackageData.Resources.Count>0)
			{
				if (!htmlPackageData.Resources.TryGetValue(hash, out resource))
					htmlPackageData.Resources.TryGetValue(hash.TrimStart('/'), out resource);
				if (resource!=null)
					return resource;
			}
			if (Resource.GetResourceIdFromUrl(hash) != 0)
				resource = note.Resources.Find(r => Resource.GetResourceUrl(r) == hash);
			if (resource == null)
				resource = note.Resources.Find(r => string.Compare(r.DisplayName, hash, StringComparison.InvariantCultureIgnoreCase) == 0);

			return resource;
		}

		/// <summary>
		/// Records each encrypted block once; a later block with an id already recorded is ignored.
		/// </summary>
		public void enConverter_CryptedContent(ENConverter converter, Note note, string crypted, int id, string hint, string cipher, string length)
		{
			if (note.CryptedContents.Find(cc => cc.Id == id) == null)
			{
				note.CryptedContents.Add(new CryptedContent(id, crypted, cipher, length, hint));
			}
		}

		/// <summary>
		/// Full always allows loading. Otherwise the part must be requested and not yet recorded in
		/// LoadedFields; for example, with LoadedFields equal to Tags, a request for Tags and Title
		/// gives false for Tags.
		/// </summary>
		private static bool AllowLoad(Note note, NoteLoad whatToLoad, NoteLoad comparer)
		{
			return ((whatToLoad == NoteLoad.Full) ||
				((whatToLoad & comparer) == comparer && (note.LoadedFields & comparer) != comparer));
		}

		#endregion

		#region UpdateNote

		/// <summary>
		/// Uses the default conversion and the note's own change flags.
		/// </summary>
		public UpdateNoteResult UpdateNote(Note note, Transaction transaction)
		{
			return UpdateNote(note, transaction, ConversionType.Default);
		}

		public UpdateNoteResult UpdateNote(Note note, Transaction transaction, NoteChanges noteChanges)
		{
			return UpdateNote(note, transaction, ConversionType.Default, noteChanges);
		}

		public UpdateNoteResult UpdateNote(Note note, Transaction transaction, ConversionType type)
		{
			return UpdateNote(note, transaction, type, note.NoteChanges);
		}

		/// <summary>
		/// Returns NoNote or NoChanges before touching the transaction. With ConvertEnml set on a
		/// non-ink note, HtmlContent becomes ENML and unreferenced resources are queued for
		/// deletion. Then each flagged field is written through the transaction cast to AutoTran,
		/// which throws for any other Transaction type. Success clears NoteChanges. Exceptions are
		/// logged and become TranFailure.
		/// </summary>
		public UpdateNoteResult UpdateNote(Note note, Transaction transaction, ConversionType type, NoteChanges noteChanges)
		{
			try
			{
				if (note == null)
				{
					return UpdateNoteResult.NoNote;
				}

				NoteChanges changes = noteChanges;
				if (changes == NoteChanges.None)
					return UpdateNoteResult.NoChanges;

				// Removing before adding keeps the commit handler attached at most once per
				// transaction when the same transaction updates several notes.
				if (transaction != null && type == ConversionType.Default)
				{
					transaction.Committed -= transaction_Committed;
					transaction.Committed += transaction_Committed;
					transaction.Tag = note;
				}

				bool result = true;
				int uid = note.Uid;
				// Exposes the transaction to RecognizeDefaultResource, which creates replacement
				// resources in it during conversion.
				note.Tag = transaction;
				var deletedResources = new List<Resource>();

				if ((changes & NoteChanges.ConvertEnml) == NoteChanges.ConvertEnml && !note.IsInk)
				{
					List<int> actualResources = new List<int>();
					using (ENConverter enConverter = new ENConverter())
					{
						enConverter.Note = note;
						enConverter.ResourceRecognized += enConverter_ResourceRecognized;
						enConverter.Type = type;
						enConverter.GetFontSizeAction += OnGetFontSizeAction;
						try
						{
							string value = enConverter.ConvertHtmlToEnml(note.HtmlContent);
							// A null conversion result is treated as empty content.
							value = value ?? "";

							// The size check counts only the resources the converter reported as
							// still referenced.
							if (note.WillContentExceedMaxSize(value, false, enConverter.ActualResources))
							{
								if (transaction != null)
								{
									// if transaction has already done some work, reset it before bail out
									transaction.Reset();
								}

								//still set the value so the editor will be updated to same content as note is
								note.SetContents(value, true);
								note.NoteChanges = NoteChanges.None;
								return UpdateNoteResult.NoteLimitError;
							}

							note.SetContents(value, false);
							actualResources.AddRange(enConverter.ActualResources);

							// SetContents may raise further flags, and from here on the note's own
							// flags drive the writes instead of the noteChanges argument.
							changes = note.NoteChanges;
						}
						catch (Exception e)
						{
							e.Data["NoteHtmlContent"] = note.HtmlContent;
							Logger.Instance.Error(e);
							actualResources.AddRange(note.Resources.Select(r => r.Uid));
						}
					}
					// Any resource the converter did not report as still referenced in the HTML is
					// queued for deletion. If conversion threw, every resource of the note is kept
					// as actual, so none is queued.
					for (int i = 0; i < note.Resources.Count; i++)
					{
						if (!actualResources.Contains(note.Resources[i].Uid))
						{
							Logger.Instance.Info(string.Format("UpdateNote: Resource uid -'{0}', hash - '{1}' will be deleted.", note.Resources[i].Uid, note.Resources[i].DisplayName));
							deletedResources.Add(note.Resources[i]);
							changes |= NoteChanges.Resources;
						}
					}
					actualResources.Clear();
				}

				// Each block below writes one field only when its flag is set, all through the
				// same transaction.
				if ((changes & NoteChanges.Notebook) == NoteChanges.Notebook)
					this.CurrentENBase.SetNoteNotebook((AutoTran)transaction, uid, (int)note.NotebookID);

				if ((changes & NoteChanges.Author) == NoteChanges.Author)
					result &= this.CurrentENBase.SetNoteAuthor((AutoTran)transaction, uid, note.Author);

				if ((changes & NoteChanges.Source) == NoteChanges.Source)
					this.CurrentENBase.SetNoteSource((AutoTran)transaction, uid, note.Source);

				if ((changes & NoteChanges.SourceApp) == NoteChanges.SourceApp)
					this.CurrentENBase.SetNoteSourceApp((AutoTran)transaction, uid, note.SourceApp);

				if ((changes & NoteChanges.SourceURL) == NoteChanges.SourceURL)
					result &= this.CurrentENBase.SetNoteSourceURL((AutoTran)transaction, uid, note.SourceURL);

				if ((changes & NoteChanges.Title) == NoteChanges.Title)
					this.CurrentENBase.SetNoteTitle((AutoTran)transaction, uid, note.Title == null ? null : note.Title.Trim());

				if ((changes & NoteChanges.Altitude) == NoteChanges.Altitude)
					this.CurrentENBase.SetNoteAltitude((AutoTran)transaction, uid, note.Altitude);

				if ((changes & NoteChanges.Longitude) == NoteChanges.Longitude)
					this.CurrentENBase.SetNoteLongitude((AutoTran)transaction, uid, note.Longitude);

				if ((changes & NoteChanges.Latitude) == NoteChanges.Latitude)
					this.CurrentENBase.SetNoteLatitude((AutoTran)transaction, uid, note.Latitude);

				if ((changes & NoteChanges.GeoCountry) == NoteChanges.GeoCountry)
					this.CurrentENBase.SetNoteGeoCountry((AutoTran)transaction, uid, note.GeoCountry);

				if ((changes & NoteChanges.GeoAdminLevel1) == NoteChanges.GeoAdminLevel1)
					this.CurrentENBase.SetNoteGeoAdminLevel1((AutoTran)transaction, uid, note.GeoAdminLevel1);

				if ((changes & NoteChanges.GeoAdminLevel2) == NoteChanges.GeoAdminLevel2)
					this.CurrentENBase.SetNoteGeoAdminLevel2((AutoTran)transaction, uid, note.GeoAdminLevel2);

				if ((changes & NoteChanges.GeoAdminLevel3) == NoteChanges.GeoAdminLevel3)
					this.CurrentENBase.SetNoteGeoAdminLevel3((AutoTran)transaction, uid, note.GeoAdminLevel3);

				// Only queued resources not already deleted are removed from the store, but every
				// queued resource is loaded into memory and flagged deleted. Recognition status is
				// then recomputed, and SetRecoStatus skips the deleted entries still in the list.
				// With the Resources flag set and nothing queued, only the status is recomputed.
				if ((changes & NoteChanges.Resources) == NoteChanges.Resources)
				{
					var resourcesToDelete =
						deletedResources
							.Where(r => !r.IsDeleted);
					int[] resources = resourcesToDelete.Select(r => r.Uid).ToArray();
					if (resources.Length > 0)
					{
						foreach (Resource r in deletedResources)
						{
							//load resource in RAM for undo/redo,
							//because deleting the resource removes its data
							this.Facade.ResourceManager.LoadResource(
								r,
								ResourceLoad.Mime | ResourceLoad.SourceUrl | ResourceLoad.FileName | ResourceLoad.Content | ResourceLoad.DisplayName | ResourceLoad.IsAttachment | ResourceLoad.DataSize);
							r.IsDeleted = true;
						}
						this.Facade.ResourceManager.DeleteResources(transaction, resources);
					}
					deletedResources.Clear();

					SetRecoStatus(note);
				}

				if ((changes & NoteChanges.Content) == NoteChanges.Content)
					result &= this.CurrentENBase.SetNoteContent((AutoTran)transaction, uid, note.Content);

				if ((changes & NoteChanges.Tags) == NoteChanges.Tags)
					this.CurrentENBase.SetNoteTags((AutoTran)transaction, uid, note.Tags.Select(tag => tag.Uid));

				if ((changes & NoteChanges.DateCreated) == NoteChanges.DateCreated)
					this.CurrentENBase.SetNoteCreatedDate((AutoTran)transaction, uid, note.DateCreated);

				if ((changes & NoteChanges.DueDate) == NoteChanges.DueDate)
					this.CurrentENBase.SetNoteDueDate((AutoTran)transaction, uid, note.DueDate);

				if ((changes & NoteChanges.DateUpdated) == NoteChanges.DateUpdated)
					result &= this.CurrentENBase.SetNoteUpdatedDate((AutoTran)transaction, uid, note.DateUpdated);

				// Content attributes are refreshed only for content, title, source, tags, notebook
				// or resource changes; author, geo and date changes do not trigger it.
				if ((changes & NoteChanges.Content) == NoteChanges.Content ||
						(changes & NoteChanges.Title) == NoteChanges.Title ||
						(changes & NoteChanges.Source) == NoteChanges.Source ||
						(changes & NoteChanges.Tags) == NoteChanges.Tags ||
						 (changes & NoteChanges.Notebook) == NoteChanges.Notebook ||
						 (changes & NoteChanges.Resources) == NoteChanges.Resources
					)
					result &= CurrentENBase.UpdateNoteContentAttributes((AutoTran)transaction, uid);

				note.NoteChanges = NoteChanges.None;

				note.Tag = null;
			}
			catch (Exception e)
			{
				Logger.Instance.Error(e);
				// Reported as TranFailure, so UpdateNote(note, changes) does not commit.
				return UpdateNoteResult.TranFailure;
			}

			return UpdateNoteResult.Success;
		}

		/// <summary>
		/// Maps a font size string to the nearest known FontSize and returns its Size, or 0 when
		/// none is found.
		/// </summary>
		public int OnGetFontSizeAction(ref string fontsize)
		{
			FontSize fs = FontSizes.GetFontSize(fontsize, FontSizes.RetValue.Near);
			if (fs == null)
			{
				return 0;
			}
			
			return fs.Size;
		}

		/// <summary>
		/// Detaches itself first, so it runs once per subscription. Title and Size are cleared from
		/// LoadedFields on each updated note, and title, size and sync data are then reloaded in
		/// one bulk pass with no progress handler. Errors are logged.
		/// </summary>
		private void transaction_Committed(Transaction tran)
		{
			try
			{
				tran.Committed -= transaction_Committed;
				if (tran.UpdatedNotes.Count > 0)
				{
					//no need to update all note, because updated only title, size and sync properties...
					foreach (Note note in tran.UpdatedNotes)
					{
						note.LoadedFields &= ~NoteLoad.Title;
						note.LoadedFields &= ~NoteLoad.Size;
					}

					BulkLoadNotes(
						new NoteSource(tran.UpdatedNotes),
						NoteLoad.Title | NoteLoad.Size | NoteLoad.Sync, null);
				}
			}
			catch (Exception e) { Logger.Instance.Error(e); }
		}

		/// <summary>
		/// Runs the update in its own transaction and commits only on Success; a failed commit
		/// becomes TranFailure. NoNote and NoChanges are returned without a commit. The change
		/// flags are captured before the update because UpdateNote clears them, so the error log
		/// shows what was attempted. The using block disposes the transaction on every path.
		/// </summary>
		public UpdateNoteResult UpdateNote(Note note, NoteChanges noteChanges)
		{
			UpdateNoteResult result = UpdateNoteResult.Success;
			bool commited = false;
			using (Transaction tr = this.Facade.TransactionManager.CreateTransaction())
			{
				NoteChanges noteChange = note.NoteChanges;
				result = UpdateNote(note, tr, noteChanges);
				if (result == UpdateNoteResult.Success)
				{
					commited = tr.Commit();
					if (!commited) result = UpdateNoteResult.TranFailure;
				}

				if (result == UpdateNoteResult.TranFailure || result == UpdateNoteResult.NoteLimitError)
				{
					Logger.Instance.Error(string.Format("Note {0}; Didn't update, because of '{1}'. Note changes:{2} Note content: {3}",
						note, result, noteChange, note.Content));
				}
			}
			return result;
		}

		public UpdateNoteResult UpdateNote(Note note)
		{
			return UpdateNote(note, note.NoteChanges);
		}

		/// <summary>
		/// Called by the converter for each resource reference during HTML-to-ENML conversion.
		/// Default conversion is delegated to RecognizeDefaultResource. OneNote import matches by
		/// SourceUrl contained in res, preferring non-deleted resources, records the match as
		/// actual and fills md5 and type. It returns convertToEnMedia even when nothing matches. An
		/// empty res, any other conversion type, or an exception gives saveAsImg.
		/// </summary>
		public ENConverter.ImageAction_e enConverter_ResourceRecognized(ENConverter converter, ref String res, ref String md5, ref String type, Note note)
		{
			try
			{
				if (!String.IsNullOrEmpty(res))
				{
					if (converter.Type == ConversionType.Default)
					{
						return RecognizeDefaultResource(ref res, converter, note, out md5, out type);
					}
					else if (converter.Type == ConversionType.OneNoteImport)
					{
						string resValue = res;
						Resource resource = note.Resources.Find(r => !r.IsDeleted && resValue.Contains(r.SourceUrl)) ??
							note.Resources.Find(r => r.IsDeleted && resValue.Contains(r.SourceUrl));

						if (resource != null)
						{
							converter.ActualResources.Add(resource.Uid);

							var resourceDisplayName = this.Facade.CurrentENBase.GetDisplayName(resource.Uid);
							// A display name equal to the uid text, such as "42" for uid 42,
							// counts as no real name, so the existing DisplayName is kept.
							if (resourceDisplayName != resource.Uid.ToString())
								resource.DisplayName = resourceDisplayName;

							md5 = resource.DisplayName;
							type = resource.MimeType;
						}
						else
						{
							Logger.Instance.Info(String.Format("ResourceRecognized: Can't find resource {0}, {1}, {2}. Resource will be deleted.", res, md5, type));
						}
						return ENConverter.ImageAction_e.ImageAction_convertToEnMedia;
					}
				}
			}
			catch (Exception e)
			{
				e.Data["Res"] = res;
				e.Data["md5"] = md5;
				e.Data["type"] = type;
				Logger.Instance.Error(e);
			}
			return ENConverter.ImageAction_e.ImageAction_saveAsImg;
		}

		/// <summary>
		/// Unescapes res, falling back to the raw text if that throws, and only en-resource urls
		/// are matched; System.Uri reports the scheme in lower case. The id is parsed from the
		/// original res. A non-deleted resource with that id is used directly. Otherwise a deleted
		/// one is copied into a new resource created in note.Tag's transaction; PreviousUid keeps
		/// the old id and res is rewritten to the new url. No match returns remove, which drops the
		/// reference.
		/// </summary>
		private ENConverter.ImageAction_e RecognizeDefaultResource(ref String res, ENConverter converter, Note note, out String md5, out String type)
		{
			md5 = null;
			type = null;
			string unescapedRes;
			try
			{
				unescapedRes = Uri.UnescapeDataString(res);
			}
			catch
			{
				//for the situation when res cannot be unescaped
				unescapedRes = res;
			}
			var uri = new Uri(unescapedRes, UriKind.RelativeOrAbsolute);
			Resource resource = null;

			int resourceId = Resource.GetResourceIdFromUrl(res);
			if (uri.IsAbsoluteUri && uri.Scheme == "en-resource")
			{
				if (resourceId > 0)
					resource = note.Resources.Find(r => r.Uid == resourceId && !r.IsDeleted);
				if (resource == null)
				{
					//try search in deleted resources...(for example after copypate note within one client)
					resource = note.Resources.Find(r => r.Uid == resourceId && r.IsDeleted);
					if (resource != null)
					{
						//if resource is deleted -> add new resource to note 
						var newResource = new Resource
						{
							Content = resource.Content,
							FileName = resource.FileName,
							SourceUrl = resource.SourceUrl,
							IsAttachment = Resource.IsAttachmentByDefault(resource)
						};

						newResource = this.Facade.ResourceManager.CreateResource(note.Tag as Transaction, note.Uid, newResource);
						note.Resources.Add(newResource);
						newResource.PreviousUid = resourceId;
						res = Resource.GetResourceUrl(newResource);
						resource = newResource;
					}

				}
			}

			if (resource != null)
			{
				converter.ActualResources.Add(resource.Uid);

				var resourceDisplayName = this.Facade.CurrentENBase.GetDisplayName(resource.Uid);
				if (resourceDisplayName != resource.Uid.ToString())
					resource.DisplayName = resourceDisplayName;

				md5 = resource.DisplayName;
				type = resource.MimeType;
				return ENConverter.ImageAction_e.ImageAction_convertToEnMedia;
			}
			else
			{
				Logger.Instance.Info(String.Format("ResourceRecognized: Can't find resource {0}, {1}, {2}. Resource will be deleted.", res, md5, type));
				return ENConverter.ImageAction_e.ImageAction_remove;
			}
		}

		#endregion


		/// <summary>
		/// Errors are logged and swallowed, so the caller gets no signal that deletion failed.
		/// </summary>
		public void DeleteNotes(AutoTran tran, int[] ids)
		{
			try
			{
				CurrentENBase.DeleteNotes(tran, ids);
			}
			catch (Exception e)
			{
				Logger.Instance.Error(e);
			}
		}

		/// <summary>
		/// Creates the store row, builds a Note for the new id, gives it ink ENML or empty HTML,
		/// and runs UpdateNote in the caller's transaction. Returns null if anything throws.
		/// </summary>
		public Note CreateNote(string displayName, NoteType noteType,
			Transaction transaction, bool isInkNote, int fontSize)
		{
			try
			{
				int noteId = CurrentENBase.CreateNote((AutoTran)transaction, displayName, noteType);
				Note note = new Note(noteId);
				note.Uid = noteId;
				if (isInkNote)
				{
					note.Content = InkNoteContent;
				}
				else
				{
					note.HtmlContent = "<html></html>";

				}
				UpdateNote(note, transaction);
				return note;
			}
			catch (Exception e)
			{
				Logger.Instance.Error(e);
			}
			return null;
		}

		/// <summary>
		/// Fills the caller's Note instead of making one. Existing non-empty HtmlContent is kept,
		/// while ink notes always get the ink ENML.
		/// </summary>
		public void CreateNote(Note note, string displayName, NoteType noteType,
			Transaction transaction, bool isInkNote, int fontSize)
		{
			try
			{
				int noteId = CurrentENBase.CreateNote((AutoTran)transaction, displayName, noteType);
				note.Uid = noteId;
				if (isInkNote)
				{
					note.Content = InkNoteContent;
				}
				else if (string.IsNullOrEmpty(note.HtmlContent))
				{
					note.HtmlContent = "<html></html>";
				}

				UpdateNote(note, transaction);
			}
			catch (Exception e)
			{
				Logger.Instance.Error(e);
			}
		}

		public Note CreateNote(string displayName, NoteType noteType, Transaction transaction, int fontSize)
		{
			return CreateNote(displayName, noteType, transaction, false, fontSize);
		}

		public void CreateNote(Note note, string displayName, NoteType noteType, Transaction transaction, int fontSize)
		{
			CreateNote(note, displayName, noteType, transaction, false, fontSize);
		}

		/// <summary>
		/// A null source returns null. Otherwise the shared filter gets the new query and filters
		/// only the given ids.
		/// </summary>
		public int[] SearchNotes(int[] sourceNotes, string searchQuery)
		{
			if (sourceNotes == null)
			{
				return null;
			}

			_noteFilter.SetQuery(searchQuery, true);
			int[] results;
			_noteFilter.FilterNotes(sourceNotes, out results);
			return results;
		}

		public int GetDeletedNotesCount()
		{
			return CurrentENBase.GetDeletedNotesCount();
		}

		/// <summary>
		/// Setting cancel to true stops BulkLoadNotes; loaded and total are always passed as 0 by
		/// CheckIfCancel.
		/// </summary>
		public delegate void ProgressEventHandler(ref bool cancel, int loaded, int total);

		/// <summary>
		/// Uses the same store flags as LoadNoteInfoData, reads NoteInfo records chunk by chunk and
		/// copies them onto the matching notes. LoadNote is then called with loadNoteInfoData
		/// false, so the remaining requested parts load without a second NoteInfo read and with
		/// ResourceLoad.None. Cancellation is checked before each chunk and each note. A null chunk
		/// result ends the whole load.
		/// </summary>
		public void BulkLoadNotes(NoteSource notes, NoteLoad fieldsToLoad, ProgressEventHandler progressHandler)
		{
			var flags = Evernote.Core.NativeObjects.ENBase.NoteLoaderLoadFlags.Default;
			if ((fieldsToLoad & NoteLoad.Content) == NoteLoad.Content || fieldsToLoad == NoteLoad.Full)
				flags |= Evernote.Core.NativeObjects.ENBase.NoteLoaderLoadFlags.LoadContent;
			if ((fieldsToLoad & NoteLoad.TagsInfo) == NoteLoad.TagsInfo || fieldsToLoad == NoteLoad.Full)
				flags |= Evernote.Core.NativeObjects.ENBase.NoteLoaderLoadFlags.LoadTags;

			var uids = notes.GetUids();
			HashSet<int> completelyLoaded = new HashSet<int>();
			for (int i = 0; i < uids.Length; i += BulkCopyBuffer)
			{
				// For 120000 uids, i takes 0, 50000 and 100000, and count is 50000, 50000 and
				// 20000.
				var count = Math.Min(BulkCopyBuffer, uids.Length - i);

				var partOfUids = new int[count];
				Array.Copy(uids, i, partOfUids, 0, count);
				if (CheckIfCancel(notes, completelyLoaded, progressHandler)) return;
				List<NoteInfo> noteInfoes = CurrentENBase.LoadNotesInfo(partOfUids, flags);
				if (noteInfoes == null)
					return;

				foreach (NoteInfo noteInfo in noteInfoes)
				{
					if (CheckIfCancel(notes, completelyLoaded, progressHandler)) return;
					// Records for uids the source does not hold come back null and are skipped.
					Note note = notes[noteInfo.UID];
					if (note != null)
					{
						if ((flags & Evernote.Core.NativeObjects.ENBase.NoteLoaderLoadFlags.LoadContent) == Evernote.Core.NativeObjects.ENBase.NoteLoaderLoadFlags.LoadContent)
							note.Content = noteInfo.Content;
						if ((flags & Evernote.Core.NativeObjects.ENBase.NoteLoaderLoadFlags.LoadTags) == Evernote.Core.NativeObjects.ENBase.NoteLoaderLoadFlags.LoadTags)
						{
							GetNoteInfoTags(note, noteInfo);
						}

						note.NotebookID = noteInfo.NotebookUID;
						// Assigned directly here, without the BeginEdit and EndEdit bracket used
						// in LoadNoteInfoData.
						note.Title = noteInfo.Title;
						note.Author = noteInfo.Author;
						note.DateCreated = noteInfo.DateCreated;
						note.DateUpdated = noteInfo.DateUpdated;
						note.DueDate = noteInfo.DueDate;
						note.Source = noteInfo.Source;
						note.SourceApp = noteInfo.SourceApp;
						note.SourceURL = noteInfo.SourceURL;
						note.Altitude = noteInfo.Altitude;
						note.Latitude = noteInfo.Latitude;
						note.Longitude = noteInfo.Longitude;
						note.Size = noteInfo.NoteSize;
						note.SyncRequired = noteInfo.SyncRequired;
						note.IsDeletedNote = noteInfo.Deleted;
						note.GeoCountry = noteInfo.GeoCountry;
						note.GeoAdminLevel1 = noteInfo.GeoAdminLevel1;
						note.GeoAdminLevel2 = noteInfo.GeoAdminLevel2;
						note.GeoAdminLevel3 = noteInfo.GeoAdminLevel3;
						LoadNote(note, fieldsToLoad, ResourceLoad.None, false);

						// Notes recorded here are the ones CheckIfCancel keeps if loading is
						// cancelled.
						completelyLoaded.Add(note.Uid);
					}
				}
			}
		}

		/// <summary>
		/// Without a handler it never cancels. On cancel, every uid not yet completely loaded is
		/// removed from the source, so the source is left holding only fully loaded notes.
		/// </summary>
		private bool CheckIfCancel(NoteSource notes, IEnumerable<int> completelyLoaded, ProgressEventHandler progressHandler)
		{
			bool isCancel = false;
			if (progressHandler != null)
			{
				progressHandler(ref isCancel, 0, 0);
				if (isCancel)
				{
					var uids = notes.GetUids();
					if (uids != null)
					{
						var rest = uids.Except(completelyLoaded).ToArray();
						notes.Remove(rest);
					}
				}
			}
			return isCancel;
		}
	}
}

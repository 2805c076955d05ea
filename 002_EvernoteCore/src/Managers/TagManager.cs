/*
 * Keeps a cache of Tag objects keyed by UID, filled from the native category store. GetTags
 * rebuilds it: it finds categories with no parent, clears the cache and loads each top-level tag
 * recursively with its name, notes and subtags, caching every tag visited. Create, update and
 * delete write to the store first, then adjust the cache under a lock. The counting and grouping
 * helpers query note tags directly without using the cache, and GetCachedTags hands lookups to
 * event subscribers.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Evernote.Core.NativeObjects;
using Evernote.Core.Entities;
using Evernote.Common.Exceptions;
using Evernote.Common.Logging;

namespace Evernote.Core.Managers
{
	public class TagManager : BaseManager
	{
		/// <summary>
		/// Lock taken around cache writes in LoadTags, UpdateTag, CreateTag and the delete methods.
		/// </summary>
		private readonly object sync = new object();
		/// <summary>
		/// Maps UID to Tag; AddTag keeps the first entry for a key and never stores a tag whose Uid
		/// is 0.
		/// </summary>
		private readonly Dictionary<int, Tag> _tags;

		public TagManager(Facade facade)
			: base(facade)
		{
			_tags = new Dictionary<int, Tag>();
		}

        /// <summary>
        /// Counts distinct tag IDs over all notes in the notebooks: notes tagged [1, 2] and [2, 3]
        /// give 3; null notebooks give 0.
        /// </summary>
        public int GetTagsCount(List<Notebook> notebooks)
        {
            HashSet<int> tags = new HashSet<int>();
            if (notebooks != null)
            {
                foreach (Notebook notebook in notebooks)
                {
                    if (notebook.Notes != null)
                    {
                        foreach (int noteId in notebook.Notes)
                        {
                            int[] noteCategories;
                            Facade.CurrentENBase.GetNoteTags(noteId, out noteCategories);
                            if (noteCategories != null)
                            {
                                foreach (int tagId in noteCategories)
                                {
                                    tags.Add(tagId);
                                }
                            }
                        }
                    }
                }
            }
            return tags.Count;
        }

		/// <summary>
		/// Null arrays from the store become null sets, not empty ones; the return value is the
		/// store's own result.
		/// </summary>
		public bool GetNotesTags(int[] notes, out HashSet<int> tagsWithParents, out HashSet<int> tagsWithoutParents)
        {
            int[] r;
            int[] withoutParent;

            bool result = CurrentENBase.GetNotesTags(notes, out r, out withoutParent);
            tagsWithParents = (r == null) ? null : new HashSet<int>(r);
            tagsWithoutParents = (withoutParent == null) ? null : new HashSet<int>(withoutParent);

            return result;
        }

        /// <summary>
        /// Groups note IDs by tag display name, so two tags with the same name share one key: note
        /// 10 tagged A and B plus note 11 tagged A give {A: [10, 11], B: [10]}.
        /// </summary>
        public IDictionary<string, IList<int>> GetDictionaryTagNotes(int[] notes)
        {
            IDictionary<string, IList<int>> tags = new Dictionary<string, IList<int>>();

            if (notes != null)
            {
                foreach (int noteId in notes)
                {
                    int[] noteCategories;
                    Facade.CurrentENBase.GetNoteTags(noteId, out noteCategories);
                    if (noteCategories != null)
                    {
                        foreach (int noteTag in noteCategories)
                        {
                            string tag = Facade.CurrentENBase.GetDisplayName(noteTag);
                            if (!tags.ContainsKey(tag))
                                tags.Add(tag, new List<int>());

                            tags[tag].Add(noteId);
                        }
                    }
                }
            }
            return tags;
        }

        /// <summary>
        /// Same count plus newTag.Uid, so a tag already present leaves the count unchanged; with
        /// null notebooks newTag is not added and the result is 0.
        /// </summary>
        public int GetTagsCount(List<Notebook> notebooks, Tag newTag)
        {
            HashSet<int> tags = new HashSet<int>();
            if (notebooks != null)
            {
                foreach (Notebook notebook in notebooks)
                {
                    if (notebook.Notes != null)
                    {
                        foreach (int noteId in notebook.Notes)
                        {
                            int[] noteCategories;
                            Facade.CurrentENBase.GetNoteTags(noteId, out noteCategories);
                            if (noteCategories != null)
                            {
                                foreach (int tagId in noteCategories)
                                {
                                    tags.Add(tagId);
                                }
                            }
                        }
                    }
                }
                tags.Add(newTag.Uid);
            }
            return tags.Count;
        }

		/// <summary>
		/// On any exception the error is logged and the list built so far is returned, which may be
		/// partial.
		/// </summary>
		private List<Tag> LoadTags()
		{
			List<Tag> tags = null;
			try
			{
				tags = new List<Tag>();

				int[] tagIds;
                
                CurrentENBase.GetCategories(out tagIds);

				IList<int> topUidTags = new List<int>();
				for (int i = 0; i < tagIds.Length; i++)
				{
					int[] parents;
					
                    CurrentENBase.GetParentCategories(tagIds[i], out parents);
					// A category counts as top-level when the store returns no parent array or an
					// empty one.
					if (parents == null || parents.Length == 0)
					{
						topUidTags.Add(tagIds[i]);
					}
				}

				// The cache is cleared and refilled here, so afterwards it holds only tags
				// reachable from top-level tags, and anything created earlier but unreachable is
				// dropped.
				lock (sync)
				{
					_tags.Clear();
					foreach (int p in topUidTags)
					{
						// GetTag loads this tag and all its descendants, adding each to the cache.
						Tag tag = GetTag(new Tag { Uid = p });
						tags.Add(tag);
					}
				}
			}
			catch (Exception e)
			{
				Logger.Instance.Error(e);
			}
			return tags;
		}	

		/// <summary>
		/// Returns false for a null tag and also when no changes are flagged; otherwise only the
		/// flagged properties are written and true means every write succeeded.
		/// </summary>
		public bool UpdateTag(AutoTran tran, Tag tag)
		{
			try
			{			
				bool result = false;
				if (tag == null)
				{
					return false;
				}
				if (tag.Changes != TagChanges.None)
				{
					result = true;
					int parentId = 0;
					// The cycle check runs before any write; with no parent, parentId stays 0 and
					// a Parent change writes 0.
					if (tag.ParentTag != null)
					{
						parentId = tag.ParentTag.Uid;	
						if (CurrentENBase.CheckRecursiveTags(parentId, tag.Uid))
							throw new TagCircularReferenceException();
					}
					
					lock (sync)
					{
						if ((tag.Changes & TagChanges.Name) == TagChanges.Name)
						{
                            // Each write that is made must succeed for the update to count as saved.
                            result &= CurrentENBase.SetDisplayName(tran, tag.Uid, tag.Name);							
						}
						if ((tag.Changes & TagChanges.Notes) == TagChanges.Notes)
						{
                            result &= CurrentENBase.SetCategoryNotes(tran, tag.Uid, tag.Notes.ToArray());
						}
						if ((tag.Changes & TagChanges.Tags) == TagChanges.Tags)
						{
                            result &= CurrentENBase.SetSubCategories(tran, tag.Uid, tag.SubTags.Select(t => t.Uid).ToArray());
						}
						if ((tag.Changes & TagChanges.Parent) == TagChanges.Parent)
						{
                            result &= CurrentENBase.SetParentCategory(tran, tag.Uid, parentId);
						}
						// The cache entry is replaced even when one of the writes returned false.
						_tags[tag.Uid] = tag;
					}
				}
				// Reached only without an exception; after a logged failure the change flags stay
				// set.
				tag.Changes = TagChanges.None;
				return result;
			}
            catch (TagCircularReferenceException)
            {
                throw;
            }
			catch (Exception e)
			{
				Logger.Instance.Error(e);
				return false;
			}
		}

		/// <summary>
		/// Called with the lock held by the public methods; GetTag calls it without taking the
		/// lock.
		/// </summary>
		private void AddTag(int tagId, Tag tag)
		{
			if (tag != null && !_tags.ContainsKey(tagId))
			{
				if (tag.Uid == 0)
				{
					return;
				}
				_tags.Add(tagId, tag);
			}
		}

		/// <summary>
		/// Creates the category without a transaction and without the duplicate-name check done by
		/// the overload below.
		/// </summary>
		public Tag CreateTag(string name)
		{
			int tagId = CurrentENBase.CreateCategory(null,name);
			var tag = new Tag{Uid = tagId,Name = name, Changes = TagChanges.None};
			lock (sync)
			{
				AddTag(tagId, tag);
			}
			return tag;
		}

        /// <summary>
        /// Compares lowercased names against cached tags only, ignoring entries with Uid 0, so tags
        /// never loaded into the cache are not found.
        /// </summary>
        public bool TagExist(string name)
        {
            if (string.IsNullOrEmpty(name))
                return false;
           return _tags.Values.FirstOrDefault(t => t.Name.ToLower() == name.ToLower() && t.Uid != 0) != null;
        }

        public IList<string> AllTagsName
        {
            get
            {
                // Only positive UIDs are included, and duplicate names appear once; the sort uses
                // string.CompareTo, which is culture-sensitive.
                var tagsName = _tags.Values.Where(t => t.Uid > 0).Select(t => t.Name).Distinct().ToList();
                tagsName.Sort(
                    delegate(string nameLeft, string nameRight)
                        {
                            return nameLeft.CompareTo(nameRight);
                        });
                return tagsName;
            }
        }

        public Tag CreateTag(AutoTran tran, string name)
        {
            // Returns null instead of creating a second tag with a name already in the cache.
            if(TagExist(name)) return null;
            int tagId = CurrentENBase.CreateCategory(tran, name);
            var tag = new Tag { Uid = tagId, Changes = TagChanges.None};
            try
            {
                tag.BeginEdit();
                tag.Name = name;
            }
            finally
            {
                tag.EndEdit();
            }   
            
            lock (sync)
            {
                AddTag(tagId, tag);
            }
            return tag;
        }

		/// <summary>
		/// The store is changed first; the cache entry is removed only after DeleteCategory
		/// returns.
		/// </summary>
		public void DeleteTag(Transaction tran, int uid)
		{
			CurrentENBase.DeleteCategory(tran, uid);
			lock (sync)
			{
				RemoveFromCache(uid);
			}
		}

        public event Action<int[], List<Tag>> OnGetCachedTagsRequest;

        public event Action<string[], List<Tag>> OnGetCachedTagsByNamesRequest;

		/// <summary>
		/// Callers get an empty list when nobody handles the request event; a subscriber fills the
		/// list passed to it.
		/// </summary>
		public List<Tag> GetCachedTags(int[] uids)
		{
			List<Tag> tags = new List<Tag>();

            if(OnGetCachedTagsRequest!=null)
            {
                OnGetCachedTagsRequest(uids, tags); 
            }

			return tags;
		}

        public List<Tag> GetCachedTags(string[] names)
        {
            List<Tag> tags = new List<Tag>();

            if (OnGetCachedTagsByNamesRequest != null)
            {
                OnGetCachedTagsByNamesRequest(names, tags);
            }

            return tags;
        }

        /// <summary>
        /// Each tag is read fresh from the store with its whole subtree, and any tag not yet cached
        /// is added.
        /// </summary>
        public List<Tag> GetTags(int[] uids)
        {
            List<Tag> tags = new List<Tag>();
            foreach(var uid in uids)
            {
                tags.Add(GetTag(new Tag{Uid=uid}));
            }

            return tags;
        }

		public List<Tag> GetTags()
		{
            return LoadTags();
		}

        public int[] GetNotesTag(int uid)
        {
            int[] result;
            CurrentENBase.GetCategoryNotes(uid, out result);
            return result;
        }

		/// <summary>
		/// The argument is the tag being loaded, not its parent; its name, notes and subtags are
		/// filled in and the same object is returned.
		/// </summary>
		public Tag GetTag(Tag parentTag)
		{
			int tagId = parentTag.Uid;
			try
			{
				parentTag.BeginEdit();
				parentTag.Name = CurrentENBase.GetDisplayName(parentTag.Uid);
			}
			finally
			{
				parentTag.EndEdit();
			}
			// Change flags are reset after the name is loaded.
			parentTag.Changes = TagChanges.None;
            int[] notes;

			CurrentENBase.GetCategoryNotes(tagId, out notes);
			try
			{
				parentTag.BeginEdit();
				parentTag.Notes.AddRange(notes);
			}
			finally
			{
				parentTag.EndEdit();
			}
			// The tag is cached before its children load, so each child's ParentTag chain already
			// leads back to cached tags.
			AddTag(parentTag.Uid, parentTag);
			int[] subTags;

			CurrentENBase.GetSubCategories(tagId, out subTags);
			if (subTags != null && subTags.Length > 0)
			{
				//recursive reference check
				foreach (int s in subTags)
				{
					// Skips a subtag that is this tag or any ancestor: if tag 2's parent is 1 and
					// 1 lists 2 as a subtag, loading 2 skips subtag 1.
					if (IsRecursiveReference(parentTag, s))
						continue;

					if (parentTag.SubTags.ToList().Find(t => t.Uid == s) == null)
					{
                        // Setting ParentTag lets the child's own recursion detect cycles through
                        // all its ancestors.
                        parentTag.SubTags.BaseAdd(GetTag(new Tag { Uid = s, ParentTag = parentTag }));
					}
				}
			}
			return parentTag;
		}

		/// <summary>
		/// Walks the ParentTag chain upward and returns true on the first UID match, or false at
		/// the root.
		/// </summary>
		private static bool IsRecursiveReference(Tag tag, int subTagId)
		{
			if (tag == null)
			{
				return false;
			}
			if (tag.Uid == subTagId)
				return true;
			return IsRecursiveReference(tag.ParentTag, subTagId);
		}

        /// <summary>
        /// All UIDs go to the store in one call without a transaction, then each is removed from
        /// the cache.
        /// </summary>
        public void DeleteTags(int[] uids)
        {
            CurrentENBase.DeleteCategories(null, uids);
            lock (sync)
            {
                foreach (var uid in uids)
                {
                    RemoveFromCache(uid);
                }
            }
        }

		private void RemoveFromCache( int uid)
		{
			if (_tags.ContainsKey(uid))
			{
				_tags.Remove(uid);
			}
		}
	}
}

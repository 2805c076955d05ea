/*
 * Wraps a native note database engine behind one managed class, ENBase, which owns a native
 * instance and a native note loader created from that instance. Nearly every public method follows
 * one path: call an imported function with the instance and, for writes, an AutoTran transaction;
 * pass the returned ENError to ExceptionManager.ThrowException; then turn any returned pointer
 * into a managed string through GetString or into an array through ArrayUtils.CreateArray. The
 * expected order of calls is construct with a path, Open (which records the opening thread and may
 * create the file), use, then Close or Dispose. The _connected flag gates closing and makes a few
 * getters return defaults instead of calling native code. Several create and delete methods open
 * and commit their own AutoTran when given null, while the rest pass the caller's transaction
 * straight through.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Evernote.Common.Exceptions;
using Evernote.Common.Utils;
using Evernote.Core.Base;
using Evernote.Core.Entities;
using Evernote.Core.Exceptions;
using Evernote.Core.Helpers;
using Evernote.Core.TaskProcessorCore;
using Logging = Evernote.Common.Logging;

namespace Evernote.Core.NativeObjects
{
    /// <summary>
    /// ENBase passes itself wherever an import expects the instance IntPtr, and AutoTran objects
    /// wherever an import expects a transaction IntPtr, so both rely on implicit conversions to
    /// IntPtr. The native instance comes from CENBaseCreateInstance through the base constructor.
    /// </summary>
    public class ENBase : NativeObject
    {
        #region DllImports

        /// <summary>
        /// Every import targets the same native core library and none sets CharSet. A string
        /// parameter marked LPWStr therefore crosses as a null-terminated UTF-16 pointer, while a
        /// string with no MarshalAs uses the C# default ANSI marshalling. Most imports report
        /// failure both through their result and through an ENError out parameter, and most
        /// wrappers below pass that ENError to ExceptionManager.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern IntPtr CENBaseCreateInstance();

        #region Destructor

        [DllImport("Evernote.NativeCore.dll"), Destructor]
        static extern void CENBaseDeleteInstance(IntPtr instance);

        #endregion

        /// <summary>
        /// This overload fills a caller-supplied Guid by reference. GetItemGuid uses the overload
        /// declared further down, which returns the Guid by value, and C# tells the two apart by
        /// their parameter lists.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetItemGuid(IntPtr instance, ref Guid guid, int uid, out ENError error);

        /// <summary>
        /// The count and result are ref, so the caller must initialise them; GetActiveNotes passes
        /// 0 and IntPtr.Zero. A second CENBaseGetActiveNotes import further down takes out
        /// parameters in a different order, and the call in GetActiveNotes binds to this one.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetActiveNotes(IntPtr instance, ref int count, ref IntPtr result, out ENError error);

        /// <summary>
        /// The XML comes back as a pointer that LoadProperties converts with
        /// ToStringUniFromCOAlloc, not with the GetString helper used by most other getters.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseLoadBaseProperties(IntPtr instance, out IntPtr xml, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseUpdateNoteContentAttributes(IntPtr instance, IntPtr tran, int noteId, out ENError error);

        /// <summary>
        /// Setters of this shape take the instance, a transaction handle and the new value; the
        /// managed wrappers fill the transaction slot with an AutoTran.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSaveBaseProperties(IntPtr instance, IntPtr tran,
                                                     [MarshalAs(UnmanagedType.LPWStr)] string xml,
                                                     out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetSyncLastTime(IntPtr instance, IntPtr tran, double date, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern double CENBaseGetSyncLastTime(IntPtr instance, out ENError error);

        /// <summary>
        /// Returns nothing; the address arrives only through the out pointer, and a failure shows
        /// up only in the ENError.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern void CENBaseGetUserEmailAddress(IntPtr instance, out IntPtr emailAddress, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern void CENBaseGetUserIncomingEmailAddress(IntPtr instance, out IntPtr incomingEmailAddress, out ENError error);

        /// <summary>
        /// Collection getters of this shape hand back a native buffer and an element count. The
        /// wrappers rebuild an int[] from the pair with ArrayUtils.CreateArray.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetNotes(IntPtr instance, out IntPtr retVal, out int count, out ENError error);

        /// <summary>
        /// GetItemGuid calls this overload and receives the Guid as the return value, with no
        /// separate success flag.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern Guid CENBaseGetItemGuid(IntPtr instance, int uid, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseGetActiveNotesCount(IntPtr instance, out ENError error);

        /// <summary>
        /// The flags argument is the OpenFlags value cast to int by Open, and the path is
        /// marshalled as UTF-16.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseOpen(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string pszFile, int flags, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseClose(IntPtr instance, out ENError error);

        /// <summary>
        /// Closes only the calling thread's connection, as opposed to CENBaseClose. Close calls the
        /// wrapper for this before it closes the whole base.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseCloseThreadConnection(IntPtr instance, out ENError error);

        /// <summary>
        /// The name pointer comes first and the uid second, unlike most getters. The isAlways flag
        /// is passed through unchanged, and the one-argument GetDisplayName supplies true.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern void CENBaseGetDisplayName(IntPtr instance, out IntPtr name, int uid, bool isAlways, out ENError error);

        /// <summary>
        /// The result pointer is ref, so GetNoteResourceItems starts it at IntPtr.Zero before the
        /// call.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetNoteResourceItems(IntPtr instance, int uid, ref IntPtr result, out int count, out ENError error);

        /// <summary>
        /// Returns the author pointer as the function result rather than through an out parameter;
        /// GetNoteAuthor converts it with GetString.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern IntPtr CENBaseGetNoteAuthor(IntPtr instance, int uid, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetNoteAuthor(IntPtr instance, IntPtr tran, int uid,
                                                [MarshalAs(UnmanagedType.LPWStr)] string author, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetNoteSource(IntPtr instance, int uid, out IntPtr source, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetNoteSource(IntPtr instance, IntPtr tran, int uid,
                                                [MarshalAs(UnmanagedType.LPWStr)] string source, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetNoteSourceURL(IntPtr instance, int uid, out IntPtr url, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetNoteSourceURL(IntPtr instance, IntPtr tran, int uid,
                                                   [MarshalAs(UnmanagedType.LPWStr)] string url, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetNoteSourceApp(IntPtr instance, int uid, out IntPtr app, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetNoteSourceApp(IntPtr instance, IntPtr tran, int uid,
                                                   [MarshalAs(UnmanagedType.LPWStr)] string app, out ENError error);

        /// <summary>
        /// The Aid functions return one int each and take no uid. The Aid properties near the end
        /// of the class call them on every read.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseAidContent(IntPtr instance, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseAidNotebook(IntPtr instance, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseAidCategory(IntPtr instance, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseAidResources(IntPtr instance, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseAidDateCreated(IntPtr instance, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseAidResourceData(IntPtr instance, out ENError error);

        /// <summary>
        /// The alternative flag is forwarded from GetNoteResource and selects which stored form of
        /// the resource fills the buffer.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetNoteResource(IntPtr instance, int uid, bool alternative, out IntPtr buffer, out int count,
                                                  out ENError error);

        /// <summary>
        /// The I1 return attribute makes the marshaller read a one-byte bool. Imports without it
        /// read the default four-byte Win32 BOOL, so the attribute must match how the native side
        /// declares its return type.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool CENBaseHasAlternativeResources(IntPtr instance, int uid, out ENError error);

        /// <summary>
        /// Returns an unsigned size for one item, with no separate success flag.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern uint CENBaseGetItemDataSize(IntPtr instance, int uid, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseAidTagList(IntPtr instance, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetCategories(IntPtr instance, out IntPtr retVal, out int count, out ENError error);

        /// <summary>
        /// Same shape as CENBaseGetCategories and wrapped the same way by GetCategoriesExt.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetCategoriesExt(IntPtr instance, out IntPtr retVal, out int count, out ENError error);

        /// <summary>
        /// Also marshalled as a one-byte bool. CheckRecursiveTags wraps it and passes the tag first
        /// and the subtag second.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool CENBaseCheckForCircularReference(IntPtr instance, int tagId, int subtagId, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetResources(IntPtr instance, out IntPtr retVal, out int count, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetNotebooks(IntPtr instance, out IntPtr retVal, out int count, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetSavedSearches(IntPtr instance, out IntPtr retVal, out int count, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetQueries(IntPtr instance, out IntPtr retVal, out int count, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetActions(IntPtr instance, out IntPtr retVal, out int count, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetNoteTitle(IntPtr instance, IntPtr tran, int uid, [MarshalAs(UnmanagedType.LPWStr)] string pszTitle, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetNoteTitle(IntPtr instance, int uid, out IntPtr noteTitlePtr, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetNoteGeoCountry(IntPtr instance, IntPtr tran, int uid, [MarshalAs(UnmanagedType.LPWStr)] string pszGeoCountry, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetNoteGeoCountry(IntPtr instance, int uid, out IntPtr noteGeoCountryPtr, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetNoteGeoAdminLevel1(IntPtr instance, IntPtr tran, int uid, [MarshalAs(UnmanagedType.LPWStr)] string pszGeoAdminLevel1, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetNoteGeoAdminLevel1(IntPtr instance, int uid, out IntPtr noteGeoAdminLevel1, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetNoteGeoAdminLevel2(IntPtr instance, IntPtr tran, int uid, [MarshalAs(UnmanagedType.LPWStr)] string pszGeoAdminLevel2, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetNoteGeoAdminLevel2(IntPtr instance, int uid, out IntPtr noteGeoAdminLevel2, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetNoteGeoAdminLevel3(IntPtr instance, IntPtr tran, int uid, [MarshalAs(UnmanagedType.LPWStr)] string pszGeoAdminLevel3, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetNoteGeoAdminLevel3(IntPtr instance, int uid, out IntPtr noteGeoAdminLevel3, out ENError error);

        /// <summary>
        /// The whole content string is sent as UTF-16 under the given transaction.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetNoteContent(IntPtr instance, IntPtr tran, int uid, [MarshalAs(UnmanagedType.LPWStr)] string pszContent, out ENError error);

        /// <summary>
        /// Content comes back as a pointer that GetNoteContent converts with GetString before the
        /// error is checked.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetNoteContent(IntPtr instance, int uid, out IntPtr retVal, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetNoteTags(IntPtr instance, int uid, out IntPtr retVal, out int count, out ENError error);

        /// <summary>
        /// The uids arrive as a native buffer built by NativeArray, not as a managed int[]. The
        /// call fills two separate buffers with their own counts: tags with parents and tags
        /// without parents.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetNotesTags(IntPtr instance, IntPtr uids, int uidsCount, out IntPtr tagsWithParents, out int tagsWithParentsCount, out IntPtr tagsWithoutParents, out int tagsWithoutParentsCount, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern double CENBaseGetNoteCreatedDate(IntPtr instance, int uid, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern double CENBaseGetNoteUpdatedDate(IntPtr instance, int uid, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern double CENBaseGetNoteSubjectDate(IntPtr instance, int uid, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetNoteCreatedDate(IntPtr instance, IntPtr tran, int uid, double date, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetNoteUpdatedDate(IntPtr instance, IntPtr tran, int uid, double date, out ENError error);

        /// <summary>
        /// The int[] is marshalled as a pointer to its elements with the count passed next to it.
        /// The wrappers always pass tags.Length as that count.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetNoteTags(IntPtr instance, IntPtr tran, int uid, int[] tags, int count, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetNoteSubjectDate(IntPtr instance, IntPtr tran, int uid, double date, out ENError error);

        /// <summary>
        /// Same signature as the set variant; AddNoteTags and DelNoteTags send the array and its
        /// length unchanged.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseAddNoteTags(IntPtr instance, IntPtr tran, int uid, int[] tags, int count, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseDelNoteTags(IntPtr instance, IntPtr tran, int uid, int[] tags, int count, out ENError error);

        /// <summary>
        /// Returns the notebook uid as a plain int.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseGetNoteNotebook(IntPtr instance, int uid, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetNoteNotebook(IntPtr instance, IntPtr tran, int uid, int noteBookId, out ENError error);

        /// <summary>
        /// This out-parameter overload differs from the earlier ref overload only by parameter
        /// order and passing mode, and GetActiveNotes calls the other one.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetActiveNotes(IntPtr instance, out IntPtr retVal, out int count, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetAttributes(IntPtr instance, out IntPtr retVal, out int count, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetDeletedNotes(IntPtr instance, out IntPtr retVal, out int count, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetHistoryNotes(IntPtr instance, out IntPtr retVal, out int count, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetDraftNotes(IntPtr instance, out IntPtr retVal, out int count, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetLocations(IntPtr instance, out IntPtr retVal, out int count, out ENError error);

        /// <summary>
        /// Create functions of this shape return the new item's uid as an int; the wrappers return
        /// it unchanged.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseCreateCategory(IntPtr instance, IntPtr tran,
                                                [MarshalAs(UnmanagedType.LPWStr)] string name, out ENError error);

        /// <summary>
        /// ItemType crosses as the enum's underlying value.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseCreateItem(IntPtr instance, IntPtr tran,
                                            [MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName,
                                            ItemType itemType, out ENError error);
        
        /// <summary>
        /// NoteType is passed by value beside the display name. CreateNote wraps this and may
        /// supply its own transaction.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseCreateNote(IntPtr instance, IntPtr tran,
                                            [MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName,
                                            NoteType noteType, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseCreateLocation(IntPtr instance, IntPtr tran,
                                                [MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseCreateResource(IntPtr instance, IntPtr tran,
                                                [MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName, out ENError error);

        /// <summary>
        /// Takes no instance, only the bytes and their length. The hash comes back as a string
        /// pointer, and CreateMD5 converts it with GetString.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern void CENBaseCreateMD5(byte[] resource, int resourceLength, out IntPtr md5);

        /// <summary>
        /// Also instance-free and without an ENError; CreateMime converts the out pointer whether
        /// or not the bool is true.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetMime(byte[] resource, int resourceLength,
                                       [MarshalAs(UnmanagedType.LPWStr)] string url, out IntPtr md5);

        /// <summary>
        /// CreateNotebook wraps this and commits its own transaction when it is given none.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseCreateNotebook(IntPtr instance, IntPtr tran,
                                                [MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseCreateSavedSearch(IntPtr instance, IntPtr tran,
                                                   [MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName,
                                                   [MarshalAs(UnmanagedType.LPWStr)] string pszSearchQuery,
                                                   out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseCreateQuery(IntPtr instance, IntPtr tran,
                                             [MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName, out ENError error);

        /// <summary>
        /// Single-item deletes return a bool. The batch deletes further down take an int[] with its
        /// count and return an int.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseDeleteItem(IntPtr instance, IntPtr tran, int uid, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseDeleteNote(IntPtr instance, IntPtr tran, int uid, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseDeleteCategory(IntPtr instance, IntPtr tran, int uid, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseDeleteLocation(IntPtr instance, IntPtr tran, int uid, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseDeleteResource(IntPtr instance, IntPtr tran, int uid, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseDeleteNotebook(IntPtr instance, IntPtr tran, int uid, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseDeleteSavedSearch(IntPtr instance, IntPtr tran, int uid, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseDeleteQuery(IntPtr instance, IntPtr tran, int uid, out ENError error);

        /// <summary>
        /// Batch deletes return an int rather than a bool; the wrappers hand it back unchanged.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseDeleteItems(IntPtr instance, IntPtr tran, int[] uids, int count, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseDeleteNotes(IntPtr instance, IntPtr tran, int[] uids, int count, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseDeleteCategories(IntPtr instance, IntPtr tran, int[] uids, int count, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseDeleteLocations(IntPtr instance, IntPtr tran, int[] uids, int count, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseDeleteResources(IntPtr instance, IntPtr tran, int[] uids, int count, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseDeleteNotebooks(IntPtr instance, IntPtr tran, int[] uids, int count, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseDeleteSavedSearches(IntPtr instance, IntPtr tran, int[] uids, int count, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseDeleteQueries(IntPtr instance, IntPtr tran, int[] uids, int count, out ENError error);

        /// <summary>
        /// Lists the notes of one notebook as a buffer and count pair.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetNoteBookNotes(IntPtr instance, int uid, out IntPtr retVal, out int count, out ENError error);

        /// <summary>
        /// The hash is sent as UTF-16 text, and the matching resource bytes come back as a buffer
        /// and byte count.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetNoteResourceByHash(IntPtr instance, int uid, [MarshalAs(UnmanagedType.LPWStr)] string hash, out IntPtr retVal, out int count, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetResourceDataType(IntPtr instance, int uid, out IntPtr type, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetDisplayName(IntPtr instance, IntPtr tran, int uid, [MarshalAs(UnmanagedType.LPWStr)] string type, out ENError error);

        /// <summary>
        /// The display name and url are UTF-16 strings; the resource bytes travel as a byte[] with
        /// an explicit length, which is 0 when AddNoteResource receives null.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseAddNoteResource(IntPtr instance, IntPtr tran, int uid,
                                                 [MarshalAs(UnmanagedType.LPWStr)] string displayName,
                                                 byte[] resourceContents,
                                                 int count, [MarshalAs(UnmanagedType.LPWStr)] string url, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetResourceMime(IntPtr instance, IntPtr tran, int uid,
                                                  [MarshalAs(UnmanagedType.LPWStr)] string mimeType, out ENError error);

        /// <summary>
        /// Returns the MIME string pointer directly; GetResourceMime converts it with GetString
        /// after the error check.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern IntPtr CENBaseGetResourceMime(IntPtr instance, int uid, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern double CENBaseGetResourceCreatedDate(IntPtr instance, int uid, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern double CENBaseGetResourceUpdatedDate(IntPtr instance, int uid, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetResourceCreatedDate(IntPtr instance, IntPtr tran, int uid, double date, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetResourceUpdatedDate(IntPtr instance, IntPtr tran, int uid, double date, out ENError error);

        /// <summary>
        /// Returns the query text pointer directly, converted by GetQueryQuery.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern IntPtr CENBaseGetQueryQuery(IntPtr instance, int uid, out ENError error);

        /// <summary>
        /// The three callbacks are delegates marshalled as function pointers that the native side
        /// can call during the export. The vuid array holds the uids to export, with its length in
        /// count.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool ENExportExport(IntPtr enBase, [MarshalAs(UnmanagedType.LPWStr)] string filePath,
                                          bool includeTags, int[] vuid,
                                          int count, ExportImportStartFinish exportImportStart, ExportImportStartFinish exportImportFinish,
                                          ExportImportProgress exportImportStartFinish, out ENError error);

        /// <summary>
        /// The notebook is an int, and Import sends 0 when it has no notebook id.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool ENImportImport(IntPtr enBase, [MarshalAs(UnmanagedType.LPWStr)] string filePath,
                                          int notebook, ExportImportStartFinish exportImportStart, ExportImportStartFinish exportImportFinish,
                                          ExportImportProgress exportImportStartFinish, out ENError error);

        /// <summary>
        /// The notebook creation functions from here on take no transaction parameter.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseCreateLocalNotebook(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string pszName, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseCreateSynchronizedNotebook(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string name, out ENError error);

        /// <summary>
        /// Sort order and direction are set at creation together with the name, uri and
        /// description.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseCreatePublishedNotebook(IntPtr instance,
                                                         [MarshalAs(UnmanagedType.LPWStr)] string name,
                                                         [MarshalAs(UnmanagedType.LPWStr)] string uri,
                                                         [MarshalAs(UnmanagedType.LPWStr)] string description, NoteSortOrder order,
                                                         bool ascending, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern uint CENBaseGetNoteSize(IntPtr instance, int noteId, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetNotebookDescription(IntPtr instance, int uid, out IntPtr retVal, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseGetNotebookNotesCount(IntPtr instance, int uid, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetNotebookOldNotes(IntPtr instance, int uid, out IntPtr retVal, out int count, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetNotebookPublishingURI(IntPtr instance, int uid, out IntPtr retVal, out ENError error);

        /// <summary>
        /// The ascending value is ref, so GetNotebookSorting initialises it to false first; the
        /// sort order is a plain out.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern void CENBaseGetNotebookSorting(IntPtr instance, int uid, out NoteSortOrder sortOrder, ref bool ascending, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseGetNotebookType(IntPtr instance, int uid, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetNotebookType(IntPtr instance, IntPtr tran, int uid, int flags, out ENError error);

        /// <summary>
        /// The order comes back as an int, and GetNotebookSortingFromFlags casts it to
        /// NoteSortOrder.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern void CENBaseGetNotebookSortingFromFlags(IntPtr instance, NotebookFlags flags, out int order, out bool bAscending, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseGetDefaultNotebook(IntPtr instance, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetResourceCameraMake(IntPtr instance, int uid, out IntPtr retVal, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern double CENBaseGetResourceTimestamp(IntPtr instance, int uid, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern void CENBaseGetResourceCameraModel(IntPtr instance, int uid, out IntPtr retVal, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern void CENBaseGetResourceRecoType(IntPtr instance, int uid, out IntPtr retVal, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern void CENBaseGetResourceFileName(IntPtr instance, int uid, out IntPtr retVal, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetNotebookDescription(IntPtr instance, IntPtr tran, int uid, [MarshalAs(UnmanagedType.LPWStr)] string description, out ENError error);

        /// <summary>
        /// Two separate string pointers come back, and GetUserNameAndPassword converts both before
        /// checking the error.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetUserNameAndPassword(IntPtr instance, out IntPtr userName, out IntPtr password, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetUserNameAndPassword(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string userName, [MarshalAs(UnmanagedType.LPWStr)] string password, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetCategoryNotes(IntPtr instance, int uid, out IntPtr retVal, out int count, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetQueryNotes(IntPtr instance, int uid, out IntPtr retVal, out int count, out ENError error);

        /// <summary>
        /// The bool tells whether a value exists; GetQueriesMd5 returns null when it is false.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetQueriesMd5(IntPtr instance, out IntPtr retVal, out ENError error);

        /// <summary>
        /// Void setter within a transaction; failure shows only through the ENError.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern void CENBaseSetQueriesMd5(IntPtr instance, IntPtr tran, [MarshalAs(UnmanagedType.LPWStr)] string str, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetQueryQuery(IntPtr instance, IntPtr tran, int uid, [MarshalAs(UnmanagedType.LPWStr)] string str, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetSubQueries(IntPtr instance, IntPtr tran, int uid, int[] vuid, int count, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetParentQuery(IntPtr instance, IntPtr tran, int uid, int uidParent, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetSubCategories(IntPtr instance, int uid, out IntPtr retVal, out int count, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetParentCategories(IntPtr instance, int uid, out IntPtr retVal, out int count, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseGetParentCategory(IntPtr instance, int uid, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetCategoryNotes(IntPtr instance, IntPtr tran, int uid, int[] vuid, int count, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseAddCategoryNotes(IntPtr instance, IntPtr tran, int uid, int[] vuid, int count, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseDelCategoryNotes(IntPtr instance, IntPtr tran, int uid, int[] vuid, int count, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetParentCategory(IntPtr instance, IntPtr tran, int uid, int uidNewParent, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetSubCategories(IntPtr instance, IntPtr tran, int uid, int[] vuid, int count, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseDelSubCategories(IntPtr instance, IntPtr tran, int uid, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseAddSubCategory(IntPtr instance, IntPtr tran, int uid, int uidSubCategory, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetSavedSearch(IntPtr instance, IntPtr tran, int uid, [MarshalAs(UnmanagedType.LPWStr)] string query, out ENError error);

        /// <summary>
        /// Returns the query pointer together with a count and a format value; GetSavedSearch
        /// passes on only the query text and the bool.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetSavedSearch(IntPtr instance, int uid, out IntPtr query, out int count, out int queryFormat, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern long CENBaseGetQuotaHitDelta(IntPtr instance, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern double CENBaseGetAcctUploadLimitEnd(IntPtr instance, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern long CENBaseGetAcctUploadLimit(IntPtr instance, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseGetUserPrivilegeLevel(IntPtr instance, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern long CENBaseGetSyncUploaded(IntPtr instance, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetOldPassphrase(IntPtr instance, out IntPtr retVal, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetOldPassphraseHint(IntPtr instance, out IntPtr retVal, out ENError error);

        /// <summary>
        /// This string has no MarshalAs attribute, so it is marshalled as ANSI, unlike the LPWStr
        /// strings elsewhere in this class.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetOldPassphraseHint(IntPtr instance, string value, out ENError error);

        /// <summary>
        /// Also marshalled as an ANSI string, and no transaction is taken.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetOldPassword(IntPtr instance, string value, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseGetDeletedNotesCount(IntPtr instance, out ENError error);

        /// <summary>
        /// Both the buffer pointer and the count are ref, so the native sort may hand back a
        /// different buffer and length. SortNotes rebuilds its array from whatever values come
        /// back.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSortNotes(IntPtr instance, ref IntPtr notes, ref int count, NoteSortField sort, bool descending, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseGetNoteResourcesCount(IntPtr instance, int uid, out ENError error);

        /// <summary>
        /// Takes an unmanaged int buffer instead of an int[]; SetNotebookNotes allocates and frees
        /// that buffer around the call. The bool is read as one byte.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool CENBaseSetNotebookNotes(IntPtr instance, IntPtr transaction, int notebookId, IntPtr notes, int notesCount, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetResourceAttachment(IntPtr instance, IntPtr transaction, int uid, bool isAttachment, out ENError error);

        /// <summary>
        /// The out bool is marshalled as one byte, and GetResourceAttachment inverts it before
        /// returning.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetResourceAttachment(IntPtr instance, int uid,
                                                        [MarshalAs(UnmanagedType.I1)] out bool isAttachment,
                                                        out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseDelNotebookNotes(IntPtr instance, IntPtr tran, int uid, int[] notes, int count, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseRestoreNote(IntPtr instance, IntPtr tran, int uid, out ENError error);

        /// <summary>
        /// Returns the content type as an int, which GetNoteContentType casts to ContentType.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseGetNoteContentType(IntPtr instance, int uid, out ENError error);

        #region CNoteLoader

        /// <summary>
        /// The note loader is created from the base's native instance. The constructor stores the
        /// result in _noteLoader, and Dispose releases it.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern IntPtr CNoteLoaderCreateInstance(IntPtr enbase);

        /// <summary>
        /// Dispose calls this before closing and disposing the base.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern void CNoteLoaderDeleteInstance(IntPtr noteLoader);

        /// <summary>
        /// Reads a one-byte bool. The flags argument is a NoteLoaderLoadFlags value cast to int,
        /// and noteInfo points at a native structure that LoadNoteInfo copies and releases.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool CNoteLoaderLoadNote(IntPtr noteLoader, int noteUid, out IntPtr noteInfo, int flags, out ENError error);

        /// <summary>
        /// The structure is passed by reference so the caller can preset Uid and the native side
        /// can fill the remaining fields in place.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool CENBaseGetNotebookInfo(IntPtr enbase, ref NotebookInfoInternal info, out ENError error);

        /// <summary>
        /// Returns a block of pointers, one per requested uid, each pointing at a native notebook
        /// structure.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern IntPtr CENBaseGetNotebookInfos(IntPtr enbase, int[] uids, int count, out ENError error);

        /// <summary>
        /// The flags have the same meaning as in CNoteLoaderLoadNote. LoadNotesInfo reads exactly
        /// uids.Length pointers from the block.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern IntPtr CNoteLoaderLoadNotes(IntPtr noteLoader, int[] uids, int count, int flags, out ENError error); //Возвращаем массив. Длину массива надо запоминать отдельно

        /// <summary>
        /// Bit flags that can be combined and are cast to int for the loader calls; for example
        /// LoadContent | LoadTags is 1 + 4 = 5.
        /// </summary>
        [Flags]
        public enum NoteLoaderLoadFlags
        {
            /// <summary>
            /// Zero requests none of the optional parts, and each other member is a single bit.
            /// </summary>
            Default = 0,
            LoadContent = 1,
            LoadNotebook = 2,
            LoadTags = 4
        }

        #endregion

        #region Ads

        /// <summary>
        /// The ad functions mostly come in pairs: one runs without a transaction, and a
        /// WithinTransaction twin takes an extra transaction handle.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetAds(IntPtr instance, out IntPtr retVal, out int count, out ENError error);

        /// <summary>
        /// The transaction-bound twin of CENBaseGetAds; the GetAds overload that takes an AutoTran
        /// calls it.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetAdsWithinTransaction(IntPtr instance, IntPtr pTran, out IntPtr retVal, out int count, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseGetAdsCount(IntPtr instance, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseGetAdsCountWithinTransaction(IntPtr instance, IntPtr pTran, out ENError error);

        /// <summary>
        /// Default four-byte bool return, since there is no I1 attribute.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseIsAd(IntPtr instance, int uid, out ENError error);

        /// <summary>
        /// Batch delete of ads under a transaction, returning an int as the other batch deletes do.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseDeleteAds(IntPtr instance, IntPtr pTran, int[] uids, int count, out ENError error);

        /// <summary>
        /// Removes ads under a transaction without a uid list.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseDeleteAllAds(IntPtr instance, IntPtr pTran, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetAdsLastSyncTime(IntPtr instance, double date, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetAdsLastSyncTimeWithinTransaction(IntPtr instance, IntPtr pTran, double date, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern double CENBaseGetAdsLastSyncTime(IntPtr instance, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern double CENBaseGetAdsLastSyncTimeWithinTransaction(IntPtr instance, IntPtr pTran, out ENError error);

        /// <summary>
        /// The plain setters in this region take no transaction at all, not even a null one.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetAdId(IntPtr instance, int uid, int id, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetAdIdWithinTransaction(IntPtr instance, IntPtr pTran, int uid, int id, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseGetAdId(IntPtr instance, int uid, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetAdWidth(IntPtr instance, int uid, int width, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetAdWidthWithinTransaction(IntPtr instance, IntPtr pTran, int uid, int width, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseGetAdWidth(IntPtr instance, int uid, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetAdHeight(IntPtr instance, int uid, int height, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetAdHeightWithinTransaction(IntPtr instance, IntPtr pTran, int uid, int height, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseGetAdHeight(IntPtr instance, int uid, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetAdDisplaySeconds(IntPtr instance, int uid, int displaySeconds, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetAdDisplaySecondsWithinTransaction(IntPtr instance, IntPtr pTran, int uid, int displaySeconds, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseGetAdDisplaySeconds(IntPtr instance, int uid, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetAdAdvertiserName(IntPtr instance, int uid, [MarshalAs(UnmanagedType.LPWStr)] string pszAdvertiserName, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetAdAdvertiserNameWithinTransaction(IntPtr instance, IntPtr pTran, int uid, [MarshalAs(UnmanagedType.LPWStr)] string pszAdvertiserName, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetAdAdvertiserName(IntPtr instance, int uid, out IntPtr name, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetAdDestinationUrl(IntPtr instance, int uid, [MarshalAs(UnmanagedType.LPWStr)] string destinationUrl, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetAdDestinationUrlWithinTransaction(IntPtr instance, IntPtr pTran, int uid, [MarshalAs(UnmanagedType.LPWStr)] string destinationUrl, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetAdDestinationUrl(IntPtr instance, int uid, out IntPtr retVal, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetAdImageUrl(IntPtr instance, int uid, [MarshalAs(UnmanagedType.LPWStr)] string imageUrl, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetAdImageUrlWithinTransaction(IntPtr instance, IntPtr pTran, int uid, [MarshalAs(UnmanagedType.LPWStr)] string imageUrl, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetAdImageUrl(IntPtr instance, int uid, out IntPtr retVal, out ENError error);

        /// <summary>
        /// Image bytes go across as an unmanaged buffer with a count; SetAdImageData copies the
        /// managed array into that buffer first.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetAdImageData(IntPtr instance, int uid, IntPtr buffer, int count, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetAdImageDataWithinTransaction(IntPtr instance, IntPtr pTran, int uid, IntPtr buffer, int count, out ENError error);

        /// <summary>
        /// The image bytes come back as a native buffer and count, which GetAdImageData turns into
        /// a byte[].
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetAdImageData(IntPtr instance, int uid, out IntPtr buffer, out int count, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetAdImageType(IntPtr instance, int uid, [MarshalAs(UnmanagedType.LPWStr)] string imageType, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetAdImageTypeWithinTransaction(IntPtr instance, IntPtr pTran, int uid, [MarshalAs(UnmanagedType.LPWStr)] string imageType, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetAdImageType(IntPtr instance, int uid, out IntPtr retVal, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetAdScore(IntPtr instance, int uid, double score, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetAdScoreWithinTransaction(IntPtr instance, IntPtr pTran, int uid, double score, out ENError error);

        /// <summary>
        /// The score comes back through an out double instead of the return value, which is
        /// reserved for success.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseGetAdScore(IntPtr instance, int uid, out double score, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetAdImpressionTime(IntPtr instance, int uid, int impressionTime, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetAdImpressionTimeWithinTransaction(IntPtr instance, IntPtr pTran, int uid, int impressionTime, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseGetAdImpressionTime(IntPtr instance, int uid, out ENError error);

        /// <summary>
        /// Read within a transaction; GetAdImpressionTime(AutoTran, int) wraps this.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseGetAdImpressionTimeWithinTransaction(IntPtr instance, IntPtr pTran, int uid, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetAdImpressionCount(IntPtr instance, int uid, int impressionCount, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetAdImpressionCountWithinTransaction(IntPtr instance, IntPtr pTran, int uid, int impressionCount, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseGetAdImpressionCount(IntPtr instance, int uid, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseGetAdImpressionCountWithinTransaction(IntPtr instance, IntPtr pTran, int uid, out ENError error);

        #endregion

        /// <summary>
        /// Returns the notebook count directly.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseGetNotebooksCount(IntPtr instance, out ENError error);

        /// <summary>
        /// These location functions name the instance parameter enBase, but it receives the same
        /// instance pointer as the others.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetNoteLatitude(IntPtr enBase, IntPtr transaction, int uid, double latitude, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetNoteLongitude(IntPtr enBase, IntPtr transaction, int uid, double longitude, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetNoteAltitude(IntPtr enBase, IntPtr transaction, int uid, double altitude, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern double CENBaseGetNoteLatitude(IntPtr enBase, int uid, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern double CENBaseGetNoteLongitude(IntPtr enBase, int uid, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern double CENBaseGetNoteAltitude(IntPtr enBase, int uid, out ENError error);

        /// <summary>
        /// Resource dimension setters take plain ints under a transaction.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetResourceWidth(IntPtr enBase, IntPtr transaction, int uid, int width, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetResourceHeight(IntPtr enBase, IntPtr transaction, int uid, int height, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetResourceDuration(IntPtr enBase, IntPtr transaction, int uid, int duration, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetResourceRecognition(IntPtr enBase, IntPtr transaction, int uid, [MarshalAs(UnmanagedType.LPWStr)] string recognition, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetResourceSourceURL(IntPtr enBase, IntPtr transaction, int uid, [MarshalAs(UnmanagedType.LPWStr)] string sourceUrl, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseGetResourceHeight(IntPtr enBase, int uid, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseIsDeletedNote(IntPtr enBase, int uid, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseGetResourceWidth(IntPtr enBase, int uid, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern int CENBaseGetResourceDuration(IntPtr enBase, int uid, out ENError error);

        /// <summary>
        /// Returns the recognition string pointer directly; GetResourceRecognition converts it.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern IntPtr CENBaseGetResourceRecognition(IntPtr enBase, int uid, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern IntPtr CENBaseGetResourceSourceURL(IntPtr enBase, int uid, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetNotebookPublishingURI(IntPtr instance, IntPtr tran, int uid, [MarshalAs(UnmanagedType.LPWStr)] string uri, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetNotebookSorting(IntPtr instance, IntPtr tran, int uid, NoteSortOrder order, bool bAscending, out ENError error);

        /// <summary>
        /// Sets the default notebook by uid under a transaction.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetDefaultNotebook(IntPtr instance, IntPtr tran, int uid, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetResourceTimestamp(IntPtr instance, IntPtr tran, int uid, double date, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetResourceCameraMake(IntPtr instance, IntPtr tran, int uid,
                                                        [MarshalAs(UnmanagedType.LPWStr)] string cameraMake, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetResourceCameraModel(IntPtr instance, IntPtr tran, int uid,
                                                         [MarshalAs(UnmanagedType.LPWStr)] string cameraModel, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetResourceRecoType(IntPtr instance, IntPtr tran, int uid,
                                                      [MarshalAs(UnmanagedType.LPWStr)] string recoType, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool CENBaseSetResourceFileName(IntPtr instance, IntPtr tran, int uid,
                                                      [MarshalAs(UnmanagedType.LPWStr)] string pszFileName, out ENError error);

        /// <summary>
        /// This import shares its name with the public MailNotes(int[]) method. C# tells the two
        /// apart by parameters, so the one-argument method forwards here.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern int MailNotes(IntPtr instance, int[] notes, int count, out ENError error);

        /// <summary>
        /// The callback is passed as a raw IntPtr, so PrepareNotesForPrinting relies on an implicit
        /// conversion from UrlGeneratingCallback. The printable output comes back through retVal.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool PrintNotes(IntPtr instance, int[] notes, int count, int printedWidth, out IntPtr retVal, IntPtr pUrlGeneratingCallback, out ENError error);

        /// <summary>
        /// Same callback shape as the general export. ExportNotesToHtml and ExportNotesToMht guard
        /// against empty input before calling.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern bool ExportNotesToHtml(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string filename, int[] notes, int count, ExportImportStartFinish exportImportStart, ExportImportStartFinish exportImportFinish, ExportImportProgress exportImportStartFinish, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern bool ExportNotesToMht(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string filename, int[] notes, int count, ExportImportStartFinish exportImportStart, ExportImportStartFinish exportImportFinish, ExportImportProgress exportImportStartFinish, out ENError error);

        /// <summary>
        /// Void setter within a transaction; failure is reported only through the ENError.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern void CENBaseSetNotebookQuotaHit(IntPtr enBase, IntPtr transaction, int uid, out ENError error);

        /// <summary>
        /// Returns a long for one notebook uid.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern long CENBaseGetNotebookQuotaHit(IntPtr instance, int notebookUid, out ENError error);

        /// <summary>
        /// One-byte bool return, wrapped by NoteSyncRequired.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool CENBaseNoteSyncRequired(IntPtr instance, int noteId, out ENError error);

        /// <summary>
        /// Unlike the other imports, failure text comes back as a string pointer instead of an
        /// ENError, so ExecSQL never involves ExceptionManager.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool CENBaseExecSQL(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string sql, out IntPtr error);

        /// <summary>
        /// Returns the RecoStatus enum directly as the function result.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern RecoStatus CENBaseGetNoteRecoStatus(IntPtr instance, int uid, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern uint CENBaseGetMaxNoteSizeFree(IntPtr instance, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        static extern uint CENBaseGetMaxNoteSizePremium(IntPtr instance, out ENError error);

        /// <summary>
        /// Takes and returns unsigned ids; GetResourceNote passes them through as uint.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        static extern uint CENBaseGetResourceNote(IntPtr instance, uint resourceId, out ENError error);

        #endregion

        #region Fields

        /// <summary>
        /// Native note loader handle created in the constructor from this instance and deleted in
        /// Dispose. LoadNoteInfo and LoadNotesInfo use it instead of the base instance.
        /// </summary>
        private IntPtr _noteLoader;
        /// <summary>
        /// The database path given to the constructor. It is replaced by the path a successful Open
        /// used and set to null by a successful Close.
        /// </summary>
        private string _path;
        /// <summary>
        /// The result of the last native open, cleared by a successful Close. Close,
        /// CloseThreadConnection, GetDisplayName, GetNoteCreatedDate, GetResourceCreatedDate and
        /// GetNoteAuthor check it before calling native code.
        /// </summary>
        private bool _connected;

        #endregion

        #region Public Methods

        public void AddSyncThread(Thread thread) { }
        /// <summary>
        /// The base constructor runs first with a new native instance, so _nativeInstance is
        /// already set when the note loader is created from it. Nothing is opened here; Open must
        /// be called before database work.
        /// </summary>
        public ENBase(string databasePath) : base(CENBaseCreateInstance())
        {
            _noteLoader = CNoteLoaderCreateInstance(_nativeInstance);
            _path = databasePath;
        }

        /// <summary>
        /// Subscribed to ExceptionManager.OnWrongThreadCall in Open and removed again in Close; it
        /// forwards to CheckCorrectThread.
        /// </summary>
        static void ExceptionManager_OnWrongThreadCall()
        {
            CheckCorrectThread();
        }

        /// <summary>
        /// The native int is cast to ContentType without a range check, so any value the native
        /// side returns becomes an enum value. The ENError is passed to
        /// ExceptionManager.ThrowException before the type is returned.
        /// </summary>
        public ContentType GetNoteContentType(int noteId)
        {
            ENError error;
            ContentType type = (ContentType)CENBaseGetNoteContentType(this, noteId, out error);
            ExceptionManager.ThrowException(error);
            return type;
        }

        public static void CheckCorrectThread()
        {
        }

        /// <summary>
        /// Builds a list from the threads of every task processor registered under "Database", or
        /// an empty list when there are none, then appends ExceptionManager.DBOpener. That opener
        /// is added even when it is null.
        /// </summary>
        List<Thread> GetAllowedDatabaseThreads()
        { 
            List<Thread> res=null;
            var databaseTaskProcessors = TaskProcessorController.Instance.GetProcessors("Database");
            if (databaseTaskProcessors != null)
                res = databaseTaskProcessors.Select(p => p.Thread).ToList();
            if(res==null)
                res=new List<Thread>();
            res.Add(ExceptionManager.DBOpener);
            return res;
        }

        /// <summary>
        /// Opens the path given to the constructor. A null or empty path returns false at once, and
        /// the &amp;&amp; short-circuit means the native open is never attempted.
        /// </summary>
        public bool Open(OpenFlags flags)
        {
            return !string.IsNullOrEmpty(_path) && Open(_path, flags);
        }

        public string DbPath { get { return _path; } }

        /// <summary>
        /// Subscribes the wrong-thread handler and records the calling thread as DBOpener before
        /// any file work, so both are set even if the open then fails.
        /// </summary>
        public bool Open(string database, OpenFlags flags)
        {
            ExceptionManager.OnWrongThreadCall += ExceptionManager_OnWrongThreadCall;
            ExceptionManager.DBOpener = Thread.CurrentThread;

            try
            {
                // With ofOpenAlways set and no file at the path, an empty file is created first;
                // the using block disposes the stream and the explicit Close only closes it
                // earlier.
                if ((flags & OpenFlags.ofOpenAlways) == OpenFlags.ofOpenAlways && !File.Exists(database))
                {
                    using (var temp = File.Create(database))
                        temp.Close();
                }
            }
            catch (Exception e)
            {
                // Errors while creating the file are logged and not rethrown, so the native open
                // is still tried and decides the result.
                Logging.Logger.Instance.Error(e);

            }

            ENError error;
            // _connected takes the native result before the error check, so it stays accurate even
            // if ThrowException then throws.
            _connected = CENBaseOpen(this, database, (int)flags, out error);

            ExceptionManager.ThrowException(error);

            // The stored path changes only when the native open succeeded, so a failed open keeps
            // the previous _path.
            if (_connected)
                _path = database;
            return _connected;
        }

        /// <summary>
        /// Does nothing and returns false unless connected. The teardown reverses Open: the handler
        /// is unsubscribed and DBOpener is cleared before native calls.
        /// </summary>
        public bool Close()
        {
            if (_connected)
            {
                ExceptionManager.OnWrongThreadCall -= ExceptionManager_OnWrongThreadCall;
                ExceptionManager.DBOpener = null;

                // This must run while _connected is still true, because CloseThreadConnection
                // returns early when it is false. Calling it after the flags reset would skip the
                // per-thread close.
                CloseThreadConnection();

                ENError error;
                // A true native close result marks the base as no longer connected and clears _path.
                var closed = CENBaseClose(this, out error);
                if (closed)
                {
                    _connected = false;
                    _path = null;
                    Logging.Logger.Instance.Info("Connection closed for thread: " + Thread.CurrentThread.Name);
                }
                // The error is thrown only after the state update, so a successful close clears
                // _connected and _path even if an error is also reported.
                ExceptionManager.ThrowException(error);
                return closed;
            }

            return false;
        }

        /// <summary>
        /// Closes only the calling thread's native connection. Any exception, including one raised
        /// by ThrowException, is caught and logged at Info level, so callers get false instead of
        /// an exception.
        /// </summary>
        internal bool CloseThreadConnection()
        {
            try
            {
                if (!_connected)
                    return false;

                ENError error;
                var res = CENBaseCloseThreadConnection(this, out error);
                // Unlike most wrappers, this passes null and false to ThrowException as extra
                // arguments.
                ExceptionManager.ThrowException(error, null, false);
                if (res) Logging.Logger.Instance.Info(string.Format("ThreadConnection closed for thread '{0}'", Thread.CurrentThread.Name));
                return res;
            }
            catch (Exception e)
            {
                Logging.Logger.Instance.Info(e.ToString());
            }
            return false;
        }

        /// <summary>
        /// Null or empty input returns false and leaves the caller's array untouched. Otherwise the
        /// ints are copied into a CoTaskMem buffer; for three notes that is 4 × 3 = 12 bytes.
        /// </summary>
        public bool SortNotes(ref int[] notes, NoteSortField sortBy, bool descending)
        {
            if (notes == null || notes.Length == 0)
                return false;
            var count = notes.Length;
            var ptr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(int)) * count);
            Marshal.Copy(notes, 0, ptr, count);

            ENError error;
            // The native sort gets the buffer and count by reference, so it may replace either
            // one.
            var res = CENBaseSortNotes(this, ref ptr, ref count, sortBy, descending, out error);
            ExceptionManager.ThrowException(error);
            // The caller's array is replaced with a new one built from the pointer and count the
            // native sort returned, which is why notes is a ref parameter.
            ArrayUtils.CreateArray(ptr, count, out notes, true);
            return res;
        }

        public uint GetNoteSize(int noteId)
        {
            ENError error;
            var res = CENBaseGetNoteSize(this, noteId, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        #region BaseProperties

        /// <summary>
        /// The error is checked before the pointer is read, so when ThrowException throws, xml is
        /// never converted.
        /// </summary>
        public bool LoadProperties(out string xml)
        {
            ENError error;
            IntPtr ptr;

            var res = CENBaseLoadBaseProperties(this, out ptr, out error);
            ExceptionManager.ThrowException(error);

            xml = ptr.ToStringUniFromCOAlloc();
            return res;
        }

        /// <summary>
        /// Writes the properties XML inside the caller's transaction and returns the native bool.
        /// </summary>
        public bool SaveProperties(AutoTran tran, string xml)
        {
            ENError error;
            var res = CENBaseSaveBaseProperties(this, tran, xml, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        #endregion

        #region Sync

        /// <summary>
        /// Static in effect: the native call takes no instance. A null array throws
        /// NullReferenceException at resource.Length before any native call.
        /// </summary>
        public string CreateMD5(byte[] resource)
        {
            IntPtr md5Ptr;
            CENBaseCreateMD5(resource, resource.Length, out md5Ptr);
            return GetString(md5Ptr);
        }

        /// <summary>
        /// The MIME text is converted whether or not the call succeeded, and no ENError is
        /// involved, so the bool is the only failure signal.
        /// </summary>
        public bool CreateMime(byte[] resource, string url, out string mimeType)
        {
            IntPtr mimePtr;
            var b = CENBaseGetMime(resource, resource.Length, url, out mimePtr);
            mimeType = GetString(mimePtr);
            return b;
        }

        #endregion

        /// <summary>
        /// Both ref arguments start at 0 and IntPtr.Zero because the native call reads them as well
        /// as writing them.
        /// </summary>
        public bool GetActiveNotes(out int[] activeNotes)
        {
            var count = 0;
            var result = IntPtr.Zero;

            ENError error;
            var res = CENBaseGetActiveNotes(this, ref count, ref result, out error);
            ExceptionManager.ThrowException(error);
            ArrayUtils.CreateArray(result, count, out activeNotes, true);
            return res;
        }

        /// <summary>
        /// The buffer and count from the native call become the out array through
        /// ArrayUtils.CreateArray after the error check.
        /// </summary>
        public bool GetNotes(out int[] notes)
        {
            IntPtr result;
            int count;

            ENError error;
            var res = CENBaseGetNotes(this, out result, out count, out error);
            ExceptionManager.ThrowException(error);
            ArrayUtils.CreateArray(result, count, out notes, true);
            return res;
        }

        /// <summary>
        /// Shorthand for GetDisplayName(uid, true).
        /// </summary>
        public string GetDisplayName(int uid)
        {
            return GetDisplayName(uid, true);
        }

        /// <summary>
        /// When not connected, this logs at Debug level and returns null without any native call.
        /// </summary>
        public string GetDisplayName(int uid, bool isAlways)
        {
            if (!_connected)
            {
                Logging.Logger.Instance.Debug("Database is not connected");
                return null;
            }

            ENError error;
            IntPtr namePtr;
            CENBaseGetDisplayName(this, out namePtr, uid, isAlways, out error);
            // The name is converted before the error check, so a conversion problem is absorbed by
            // GetString even when the call also reported an error.
            var res = GetString(namePtr);
            ExceptionManager.ThrowException(error);
            return res;
        }


        /// <summary>
        /// The pointer starts at IntPtr.Zero because the import declares it ref; the count is a
        /// plain out.
        /// </summary>
        public bool GetNoteResourceItems(int uid, out int[] items)
        {
            var ptr = IntPtr.Zero;
            ENError error;
            int count;

            var res = CENBaseGetNoteResourceItems(this, uid, ref ptr, out count, out error);
            ExceptionManager.ThrowException(error);
            ArrayUtils.CreateArray(ptr, count, out items, true);
            return res;
        }

        /// <summary>
        /// The alternative flag is passed straight through and picks which stored form fills the
        /// byte array.
        /// </summary>
        public bool GetNoteResource(int uid, bool alternative, out byte[] resource)
        {
            IntPtr buffer;
            int count;
            ENError error;
            var res = CENBaseGetNoteResource(this, uid, alternative, out buffer, out count, out error);
            ExceptionManager.ThrowException(error);
            ArrayUtils.CreateArray(buffer, count, out resource, true);
            return res;
        }

        /// <summary>
        /// Wraps the one-byte bool import unchanged.
        /// </summary>
        public bool HasAlternativeResource(int uid)
        {
            ENError error;
            var res = CENBaseHasAlternativeResources(this, uid, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public uint GetItemDataSize(int uid)
        {
            ENError error;
            var res = CENBaseGetItemDataSize(this, uid, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// The category list and its count come back together; the wrapper checks the error, then
        /// builds the int[].
        /// </summary>
        public bool GetCategories(out int[] retVal)
        {
            IntPtr result;
            ENError error;
            int count;

            var res = CENBaseGetCategories(this, out result, out count, out error);
            ExceptionManager.ThrowException(error);
            ArrayUtils.CreateArray(result, count, out retVal, true);
            return res;
        }

        public bool GetCategoriesExt(out int[] retVal)
        {
            IntPtr result;
            ENError error;
            int count;

            var res = CENBaseGetCategoriesExt(this, out result, out count, out error);
            ExceptionManager.ThrowException(error);
            ArrayUtils.CreateArray(result, count, out retVal, true);
            return res;
        }

        public bool GetResources(out int[] retVal)
        {
            IntPtr result;
            ENError error;
            int count;

            var res = CENBaseGetResources(this, out result, out count, out error);
            ExceptionManager.ThrowException(error);
            ArrayUtils.CreateArray(result, count, out retVal, true);
            return res;
        }

        public bool GetNotebooks(out int[] retVal)
        {
            IntPtr result;
            ENError error;
            int count;

            var res = CENBaseGetNotebooks(this, out result, out count, out error);
            ExceptionManager.ThrowException(error);
            ArrayUtils.CreateArray(result, count, out retVal, true);
            return res;
        }

        public bool GetSavedSearches(out int[] retVal)
        {
            IntPtr result;
            ENError error;
            int count;

            var res = CENBaseGetSavedSearches(this, out result, out count, out error);
            ExceptionManager.ThrowException(error);
            ArrayUtils.CreateArray(result, count, out retVal, true);
            return res;
        }

        public bool GetQueries(out int[] retVal)
        {
            IntPtr result;
            ENError error;
            int count;

            var res = CENBaseGetQueries(this, out result, out count, out error);
            ExceptionManager.ThrowException(error);
            ArrayUtils.CreateArray(result, count, out retVal, true);
            return res;
        }

        public bool GetActions(out int[] retVal)
        {
            IntPtr result;
            ENError error;
            int count;

            var res = CENBaseGetActions(this, out result, out count, out error);
            ExceptionManager.ThrowException(error);
            ArrayUtils.CreateArray(result, count, out retVal, true);
            return res;
        }

        /// <summary>
        /// The internal structure is preset with the requested Uid and passed by reference so the
        /// native call fills the rest. Its bool result is not used; only the ENError decides
        /// whether an exception is raised.
        /// </summary>
        public NotebookInfo LoadNotebook(int uid)
        {
            ENError error;

            NotebookInfoInternal info = new NotebookInfoInternal() { Uid = uid };
            CENBaseGetNotebookInfo(this, ref info, out error);
            ExceptionManager.ThrowException(error);

            return new NotebookInfo(info);
        }

        /// <summary>
        /// Null or empty input returns null without a native call. The result holds one
        /// NotebookInfo per requested uid, in the order of the input array.
        /// </summary>
        public List<NotebookInfo> LoadNotebooks(int[] uids)
        {
            if (uids == null || uids.Length == 0)
                return null;

            var count = uids.Length;
            ENError error;
            var ptr = CENBaseGetNotebookInfos(this, uids, count, out error);

            ExceptionManager.ThrowException(error);
            List<NotebookInfo> res = null;
            // A zero block pointer leaves the result null, so callers must handle null as well as
            // a list.
            if (ptr != IntPtr.Zero)
            {
                res = new List<NotebookInfo>();
                for (int i = 0; i < uids.Length; i++)
                {
                    // Reads the i-th pointer from the block; on a 64-bit process IntPtr.Size is 8,
                    // so entry 2 is at offset 16.
                    var p = Marshal.ReadIntPtr(ptr, i*IntPtr.Size);
                    var info = (NotebookInfoInternal)Marshal.PtrToStructure(p, typeof(NotebookInfoInternal));
                    var ni = new NotebookInfo(info);
                    res.Add(ni);
                    // Each entry is copied into a managed NotebookInfo first, then released
                    // through MarshalUtils.DeleteNativeObject and DestroyStructure. The copy must
                    // come first because the native memory is gone afterwards.
                    MarshalUtils.DeleteNativeObject(p);
                    Marshal.DestroyStructure(p, typeof(NotebookInfoInternal));
                }

                // The outer pointer block is freed only after every entry has been copied and
                // released.
                Marshal.FreeCoTaskMem(ptr);
            }

            return res;
        }

        /// <summary>
        /// Uses the note loader, not the base instance. The flags choose which optional parts are
        /// loaded, and the native NoteInfoInternal is copied into a managed NoteInfo before it is
        /// released.
        /// </summary>
        public bool LoadNoteInfo(int uid, out NoteInfo info, NoteLoaderLoadFlags flags)
        {
            ENError error;
            IntPtr ptrInfo;
            var res = CNoteLoaderLoadNote(_noteLoader, uid, out ptrInfo, (int)flags, out error);
            ExceptionManager.ThrowException(error);

            // The structure is read with PtrToStructure and an as cast, so a null result sets info
            // to its default and the method returns false.
            var niInfo = Marshal.PtrToStructure(ptrInfo, typeof(NoteInfoInternal)) as NoteInfoInternal;
            info = default(NoteInfo);
            if (niInfo == null) return false;
            info = new NoteInfo(niInfo);
            // The native structure is released only after the managed NoteInfo has been built from
            // it.
            MarshalUtils.DeleteNativeObject(ptrInfo);
            Marshal.DestroyStructure(ptrInfo, typeof(NoteInfoInternal));

            return res;
        }


        /// <summary>
        /// uids.Length is read before any check, so null uids throws NullReferenceException. The
        /// result holds one NoteInfo per uid, in input order, or null when the native block pointer
        /// is zero.
        /// </summary>
        public List<NoteInfo> LoadNotesInfo(int[] uids, NoteLoaderLoadFlags flags)
        {
            ENError error;
            var ptr = CNoteLoaderLoadNotes(_noteLoader, uids, uids.Length, (int)flags, out error);
            ExceptionManager.ThrowException(error);

            List<NoteInfo> retVal = null;
            if (ptr != IntPtr.Zero)
            {
                retVal = new List<NoteInfo>();
                for (int i = 0; i < uids.Length; i++)
                {
                    // Entry i lies at i × IntPtr.Size bytes into the returned block; each entry is
                    // copied, then released with MarshalUtils.DeleteNativeObject and
                    // DestroyStructure.
                    var p = Marshal.ReadIntPtr(ptr, i*IntPtr.Size);
                    var info = Marshal.PtrToStructure(p, typeof(NoteInfoInternal)) as NoteInfoInternal;
                    var ni = new NoteInfo(info);
                    retVal.Add(ni);
                    MarshalUtils.DeleteNativeObject(p);
                    Marshal.DestroyStructure(p, typeof(NoteInfoInternal));
                }

                // The pointer block itself is freed once all entries are handled.
                Marshal.FreeCoTaskMem(ptr);
            }

            return retVal;
        }

        /// <summary>
        /// The note loader is deleted before closing, and base.Dispose runs in finally. The loader
        /// therefore never outlives the instance it was created from, and the base is disposed even
        /// if Close throws.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                CNoteLoaderDeleteInstance(_noteLoader);
                Close();
            }
            finally
            {
                base.Dispose();
            }
        }

        public bool GetNoteTags(int uid, out int[] noteTags)
        {
            IntPtr result;
            ENError error;
            int count;

            var res = CENBaseGetNoteTags(this, uid, out result, out count, out error);
            ExceptionManager.ThrowException(error);
            ArrayUtils.CreateArray(result, count, out noteTags, true);
            return res;
        }

        /// <summary>
        /// Both out arrays start as null. When NativeArray.CreateNativeArray returns null for the
        /// input, the method returns false without a native call.
        /// </summary>
        public bool GetNotesTags(int[] notes, out int[] notesTagsWithParents, out int[] notesTagsWithoutParents)
        {
            notesTagsWithParents = null;
            notesTagsWithoutParents = null;

            var nativeArray = NativeArray.CreateNativeArray(notes);
            if (nativeArray == null) return false;
            IntPtr notesTagsWithParentsPtr;
            IntPtr notesTagsWithoutParentsPtr;
            ENError error;
            int notesTagsWithParentsCount;
            int notesTagsWithoutParentsCount;
            bool result;
            // The native uid buffer lives only for the call, and the using block disposes it
            // before the error check.
            using (nativeArray)
            {
                result = CENBaseGetNotesTags(this, nativeArray, nativeArray.Length, out notesTagsWithParentsPtr,
                                             out notesTagsWithParentsCount,
                                             out notesTagsWithoutParentsPtr,
                                             out notesTagsWithoutParentsCount,
                                             out error);
            }
            ExceptionManager.ThrowException(error);
            // Two independent arrays are built: tags with parents and tags without parents, each
            // with its own count.
            ArrayUtils.CreateArray(notesTagsWithParentsPtr, notesTagsWithParentsCount, out notesTagsWithParents, true);
            ArrayUtils.CreateArray(notesTagsWithoutParentsPtr, notesTagsWithoutParentsCount, out notesTagsWithoutParents, true);
            return result;
        }

        /// <summary>
        /// Returns DateTime.MinValue without any native call when the base is not connected.
        /// </summary>
        public DateTime GetNoteCreatedDate(int uid)
        {
            if (!_connected) return DateTime.MinValue;

            ENError error;
            var date = CENBaseGetNoteCreatedDate(this, uid, out error);
            ExceptionManager.ThrowException(error);
            return date.DateTimeFromDouble();
        }

        public DateTime GetSyncLastTime()
        {
            ENError error;
            var date = CENBaseGetSyncLastTime(this, out error);
            ExceptionManager.ThrowException(error);
            return date.DateTimeFromDouble();
        }

        /// <summary>
        /// Uses a ThrowException overload that takes an extra true argument, unlike the
        /// neighbouring setters.
        /// </summary>
        public bool SetSyncLastTime(AutoTran tran, DateTime date)
        {
            ENError error;
            var res = CENBaseSetSyncLastTime(this, tran, date.ToDouble(), out error);
            ExceptionManager.ThrowException(error, true);
            return res;
        }

        public DateTime GetNoteUpdatedDate(int uid)
        {
            ENError error;
            var date = CENBaseGetNoteUpdatedDate(this, uid, out error);
            ExceptionManager.ThrowException(error);
            return date.DateTimeFromDouble();
        }

        /// <summary>
        /// Reads the native subject date; the true argument lets DateTimeFromDouble return a
        /// nullable DateTime, so the due date can be absent.
        /// </summary>
        public DateTime? GetNoteDueDate(int uid)
        {
            ENError error;
            var date = CENBaseGetNoteSubjectDate(this, uid, out error);
            ExceptionManager.ThrowException(error);
            return date.DateTimeFromDouble(true);
        }

        public bool SetNoteCreatedDate(AutoTran tran, int uid, DateTime date)
        {
            ENError error;
            var res = CENBaseSetNoteCreatedDate(this, tran, uid, date.ToDouble(), out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetNoteUpdatedDate(AutoTran tran, int uid, DateTime date)
        {
            ENError error;
            var res = CENBaseSetNoteUpdatedDate(this, tran, uid, date.ToDouble(), out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetNoteDueDate(AutoTran tran, int uid, DateTime? date)
        {
            ENError error;
            var res = CENBaseSetNoteSubjectDate(this, tran, uid, date.ToDouble(), out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// Tags are sent as the array and its length, so a null array throws NullReferenceException
        /// before any native call. SetNoteTags, AddNoteTags and DelNoteTags differ only in the
        /// native function they call.
        /// </summary>
        public bool SetNoteTags(AutoTran tran, int uid, int[] tags)
        {
            ENError error;
            var res = CENBaseSetNoteTags(this, tran, uid, tags, tags.Length, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// Undoes a delete for one note inside the caller's transaction.
        /// </summary>
        public bool RestoreNote(AutoTran tran, int uid)
        {
            ENError error;
            var res = CENBaseRestoreNote(this, tran, uid, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool AddNoteTags(AutoTran tran, int uid, int[] tags)
        {
            ENError error;
            var res = CENBaseAddNoteTags(this, tran, uid, tags, tags.Length, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool DelNoteTags(AutoTran tran, int uid, int[] tags)
        {
            ENError error;
            var res = CENBaseDelNoteTags(this, tran, uid, tags, tags.Length, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// Returns the notebook uid for a note.
        /// </summary>
        public int GetNoteNotebook(int uid)
        {
            ENError error;
            var res = CENBaseGetNoteNotebook(this, uid, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetNoteNotebook(AutoTran tran, int uid, int notebookId)
        {
            ENError error;
            var res = CENBaseSetNoteNotebook(this, tran, uid, notebookId, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// Same buffer-and-count pattern as the other list getters, here for attributes.
        /// </summary>
        public bool GetAttributes(out int[] attrs)
        {
            ENError error;
            IntPtr ptr;
            int count;
            var res = CENBaseGetAttributes(this, out ptr, out count, out error);
            ExceptionManager.ThrowException(error);
            ArrayUtils.CreateArray(ptr, count, out attrs, true);
            return res;
        }

        public bool GetDeletedNotes(out int[] attrs)
        {
            ENError error;
            IntPtr ptr;
            int count;
            var res = CENBaseGetDeletedNotes(this, out ptr, out count, out error);
            ExceptionManager.ThrowException(error);
            ArrayUtils.CreateArray(ptr, count, out attrs, true);
            return res;
        }

        /// <summary>
        /// Returns the count directly, without building an array.
        /// </summary>
        public int GetDeletedNotesCount()
        {
            ENError error;
            var res = CENBaseGetDeletedNotesCount(this, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool GetHistoryNotes(out int[] attrs)
        {
            attrs = null;
            return false;
        }

        public bool GetDraftNotes(out int[] attrs)
        {
            attrs = null;
            return false;
        }

        public bool GetLocations(out int[] attrs)
        {
            ENError error;
            IntPtr ptr;
            int count;
            var res = CENBaseGetLocations(this, out ptr, out count, out error);
            ExceptionManager.ThrowException(error);
            ArrayUtils.CreateArray(ptr, count, out attrs, true);
            return res;
        }

        /// <summary>
        /// Calls the Guid-returning import overload, so the Guid comes back as the function result.
        /// </summary>
        public Guid GetItemGuid(int uid)
        {
            ENError error;
            var res = CENBaseGetItemGuid(this, uid, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// The caller's transaction is passed straight through with no fallback for null.
        /// </summary>
        public int CreateItem(AutoTran tran, string pszDisplayName, ItemType itemType)
        {
            ENError error;
            var res = CENBaseCreateItem(this, tran, pszDisplayName, itemType, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// Logs every call, then creates the note either in the caller's transaction or, when tran
        /// is null, in a new AutoTran that this method commits and disposes.
        /// </summary>
        public int CreateNote(AutoTran tran, string pszDisplayName, NoteType noteType)
        {
            Logging.Logger.Instance.Info(string.Format("CREATE NOTE: ENBase.CreateNote;"));

            ENError error;

            bool needCommit = false;
            // needCommit records that this method owns the transaction, so only a transaction
            // created here is committed and disposed here.
            if (tran == null)
            {
                needCommit = true;
                tran = new AutoTran(this);
            }

            var res = CENBaseCreateNote(this, tran, pszDisplayName, noteType, out error);

            // The commit runs before the create error is checked, so an owned transaction is
            // committed and disposed even when creation reported an error.
            if (needCommit)
            {
                ENError error2;
                tran.Commit(out error2);

                // A commit failure is only logged, so it never raises an exception; a nonzero
                // ErrorCode is the failure test.
                if (error2.ErrorCode != 0) Logging.Logger.Instance.Error(error2.GetDescription());
                tran.Dispose();
            }

            // The create error is thrown only after the owned transaction is finished. If the
            // create succeeded, the returned uid is from a committed transaction.
            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// Follows the CreateNote pattern: a null tran gets a new AutoTran that is committed,
        /// logged on failure, disposed, and only then is the create error thrown.
        /// </summary>
        public int CreateCategory(AutoTran tran, string pszDisplayName)
        {
            ENError error;

            var needCommit = false;
            if (tran == null)
            {
                tran = new AutoTran(this);
                needCommit = true;
            }
            var res = CENBaseCreateCategory(this, tran, pszDisplayName, out error);

            if (needCommit)
            {
                ENError error2;
                tran.Commit(out error2);

                if (error2.ErrorCode != 0) Logging.Logger.Instance.Error(error2.GetDescription());
                tran.Dispose();
            }

            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// Unlike CreateNote and CreateCategory, this has no fallback for a null transaction; tran
        /// goes straight to the native call.
        /// </summary>
        public int CreateLocation(AutoTran tran, string pszDisplayName)
        {
            ENError error;
            var res = CENBaseCreateLocation(this, tran, pszDisplayName, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public int CreateResource(AutoTran tran, string pszDisplayName)
        {
            ENError error;
            var res = CENBaseCreateResource(this, tran, pszDisplayName, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// Same owned-transaction pattern as CreateNote when tran is null.
        /// </summary>
        public int CreateNotebook(AutoTran tran, string pszDisplayName)
        {
            ENError error;

            var needCommit = false;
            if (tran == null)
            {
                needCommit = true;
                tran = new AutoTran(this);
            }

            var res = CENBaseCreateNotebook(this, tran, pszDisplayName, out error);

            if (needCommit)
            {
                ENError error2;
                tran.Commit(out error2);

                if (error2.ErrorCode != 0) Logging.Logger.Instance.Error(error2.GetDescription());
                tran.Dispose();
            }

            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// Owned-transaction pattern as in CreateNote; the search query text goes to native code
        /// together with the display name.
        /// </summary>
        public int CreateSavedSearch(AutoTran tran, string pszDisplayName, string pszSearchQuery)
        {
            ENError error;

            var needCommit = false;
            if (tran == null)
            {
                needCommit = true;
                tran = new AutoTran(this);
            }

            var res = CENBaseCreateSavedSearch(this, tran, pszDisplayName, pszSearchQuery, out error);

            if (needCommit)
            {
                ENError error2;
                tran.Commit(out error2);

                if (error2.ErrorCode != 0) Logging.Logger.Instance.Error(error2.GetDescription());
                tran.Dispose();
            }

            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// Passes the caller's transaction directly, with no null fallback.
        /// </summary>
        public int CreateQuery(AutoTran tran, string pszDisplayName)
        {
            ENError error;
            var res = CENBaseCreateQuery(this, tran, pszDisplayName, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// Returns the notebook's notes through the usual buffer-and-count conversion.
        /// </summary>
        public bool GetNoteBookNotes(int uid, out int[] retVal)
        {
            ENError error;
            var count = 0;
            IntPtr ptr;

            var res = CENBaseGetNoteBookNotes(this, uid, out ptr, out count, out error);

            ExceptionManager.ThrowException(error);
            ArrayUtils.CreateArray(ptr, count, out retVal, true);
            return res;
        }

        /// <summary>
        /// Single-item deletes run in the caller's transaction and return the native bool.
        /// </summary>
        public bool DeleteItem(AutoTran tran, int uid)
        {
            ENError error;

            var res = CENBaseDeleteItem(this, tran, uid, out error);

            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool DeleteNote(AutoTran tran, int uid)
        {
            ENError error;

            var res = CENBaseDeleteNote(this, tran, uid, out error);

            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool DeleteCategory(AutoTran tran, int uid)
        {
            ENError error;

            var res = CENBaseDeleteCategory(this, tran, uid, out error);

            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool DeleteLocation(AutoTran tran, int uid)
        {
            ENError error;

            var res = CENBaseDeleteLocation(this, tran, uid, out error);

            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool DeleteResource(AutoTran tran, int uid)
        {
            ENError error;

            var res = CENBaseDeleteResource(this, tran, uid, out error);

            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// The only single delete here with the owned-transaction fallback. A null tran is
        /// replaced, committed and disposed before the native error is thrown.
        /// </summary>
        public bool DeleteNotebook(AutoTran tran, int uid)
        {
            ENError error;

            var needCommit = false;
            if (tran == null)
            {
                tran = new AutoTran(this);
                needCommit = true;
            }

            var res = CENBaseDeleteNotebook(this, tran, uid, out error);

            if (needCommit)
            {
                ENError error2;
                tran.Commit(out error2);

                if (error2.ErrorCode != 0) Logging.Logger.Instance.Error(error2.GetDescription());
                tran.Dispose();
            }

            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool DeleteSavedSearch(AutoTran tran, int uid)
        {
            ENError error;

            var res = CENBaseDeleteSavedSearch(this, tran, uid, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool DeleteQuery(AutoTran tran, int uid)
        {
            ENError error;

            var res = CENBaseDeleteQuery(this, tran, uid, out error);

            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// uids.Length is read for the native count, so null throws NullReferenceException. The
        /// native int result is returned unchanged.
        /// </summary>
        public int DeleteItems(AutoTran tran, int[] uids)
        {
            ENError error;

            var res = CENBaseDeleteItems(this, tran, uids, uids.Length, out error);

            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// Unlike the other batch deletes, null or empty input returns 0 without a native call.
        /// </summary>
        public int DeleteNotes(AutoTran tran, int[] uids)
        {
            if (uids == null || uids.Length == 0)
                return 0;
            ENError error;

            var res = CENBaseDeleteNotes(this, tran, uids, uids.Length, out error);

            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// Same batch pattern as DeleteItems, for categories.
        /// </summary>
        public int DeleteCategories(AutoTran tran, int[] uids)
        {
            ENError error;

            var res = CENBaseDeleteCategories(this, tran, uids, uids.Length, out error);

            ExceptionManager.ThrowException(error);
            return res;
        }

        public int DeleteLocations(AutoTran tran, int[] uids)
        {
            ENError error;

            var res = CENBaseDeleteLocations(this, tran, uids, uids.Length, out error);

            ExceptionManager.ThrowException(error);
            return res;
        }

        public int DeleteResources(AutoTran tran, int[] uids)
        {
            ENError error;

            var res = CENBaseDeleteResources(this, tran, uids, uids.Length, out error);

            ExceptionManager.ThrowException(error);
            return res;
        }

        public int DeleteNotebooks(AutoTran tran, int[] uids)
        {
            ENError error;

            var res = CENBaseDeleteNotebooks(this, tran, uids, uids.Length, out error);

            ExceptionManager.ThrowException(error);
            return res;
        }

        public int DeleteSavedSearches(AutoTran tran, int[] uids)
        {
            ENError error;

            var res = CENBaseDeleteSavedSearches(this, tran, uids, uids.Length, out error);

            ExceptionManager.ThrowException(error);
            return res;
        }

        public int DeleteQueries(AutoTran tran, int[] uids)
        {
            ENError error;

            var res = CENBaseDeleteQueries(this, tran, uids, uids.Length, out error);

            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// The hash is matched by native code and the resource bytes come back through the
        /// buffer-and-count pair.
        /// </summary>
        public bool GetNoteResourceByHash(int uid, string hash, out byte[] retVal)
        {
            ENError error;
            var count = 0;
            IntPtr ptr;

            var res = CENBaseGetNoteResourceByHash(this, uid, hash, out ptr, out count, out error);

            ExceptionManager.ThrowException(error);
            ArrayUtils.CreateArray(ptr, count, out retVal, true);
            return res;
        }

        /// <summary>
        /// The error is checked before conversion, so the pointer is read only when ThrowException
        /// did not throw.
        /// </summary>
        public string GetResourceMime(int uid)
        {
            ENError error;
            var ptr = CENBaseGetResourceMime(this, uid, out error);
            ExceptionManager.ThrowException(error);

            return GetString(ptr);
        }

        public string GetQueryQuery(int uid)
        {
            ENError error;
            var ptr = CENBaseGetQueryQuery(this, uid, out error);
            ExceptionManager.ThrowException(error);
            return GetString(ptr);
        }

        /// <summary>
        /// Renames any item by uid inside the caller's transaction.
        /// </summary>
        public bool SetDisplayName(AutoTran tran, int uid, string displayName)
        {
            ENError error;

            var res = CENBaseSetDisplayName(this, tran, uid, displayName, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// Forwards with a null url.
        /// </summary>
        public int AddNoteResource(AutoTran tran, int uid, string displayName, byte[] resource)
        {
            return AddNoteResource(tran, uid, displayName, resource, null);
        }

        /// <summary>
        /// A terminating '\0' is appended to the display name and url before marshalling.
        /// Concatenating null with '\0' gives the one-character string "\0", so a null url reaches
        /// native code as an empty string. A null resource is sent with length 0.
        /// </summary>
        public int AddNoteResource(AutoTran tran, int uid, string displayName, byte[] resource, string url)
        {
            ENError error;

            var res = CENBaseAddNoteResource(this, tran, uid, displayName + '\0', resource,
                                             (resource == null ? 0 : resource.Length), url + '\0', out error);

            ExceptionManager.ThrowException(error);
            return res;
        }
             
        /// <summary>
        /// uids.Length is read for the count, so null uids throws. The callbacks are forwarded so
        /// native code can report start, finish and progress during the export.
        /// </summary>
        public bool Export(string filePath, bool includeTags, int[] uids, ExportImportStartFinish start, ExportImportStartFinish finish, ExportImportProgress progress)
        {
            ENError error;
            var res = ENExportExport(this, filePath, includeTags, uids, uids.Length, start, finish,
                                                  progress, out error);

            ExceptionManager.ThrowException(error);
            return res;

        }

        /// <summary>
        /// A null notebookId is sent as 0. The native bool is discarded, so failure shows only
        /// through the ENError.
        /// </summary>
        public void Import(string filePath, int? notebookId, ExportImportStartFinish start, ExportImportStartFinish finish, ExportImportProgress progress)
        {
            ENError error;

            ENImportImport(this, filePath, notebookId ?? 0, start, finish,
                                                  progress, out error);

            ExceptionManager.ThrowException(error);
        }

        /// <summary>
        /// The location and geo setters from here run inside the caller's transaction and return
        /// the native bool after the error check.
        /// </summary>
        public bool SetNoteLatitude(AutoTran transaction, int uid, double latitude)
        {
            ENError error;
            var res = CENBaseSetNoteLatitude(this, transaction, uid, latitude, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetNoteLongitude(AutoTran transaction, int uid, double longitude)
        {
            ENError error;
            var res = CENBaseSetNoteLongitude(this, transaction, uid, longitude, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetNoteAltitude(AutoTran transaction, int uid, double altitude)
        {
            ENError error;
            var res = CENBaseSetNoteAltitude(this, transaction, uid, altitude, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetNoteGeoCountry(AutoTran transaction, int uid, string geoCountry)
        {
            ENError error;
            var res = CENBaseSetNoteGeoCountry(this, transaction, uid, geoCountry, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetNoteGeoAdminLevel1(AutoTran transaction, int uid, string geoAdminLevel1)
        {
            ENError error;
            var res = CENBaseSetNoteGeoAdminLevel1(this, transaction, uid, geoAdminLevel1, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetNoteGeoAdminLevel2(AutoTran transaction, int uid, string geoAdminLevel2)
        {
            ENError error;
            var res = CENBaseSetNoteGeoAdminLevel2(this, transaction, uid, geoAdminLevel2, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetNoteGeoAdminLevel3(AutoTran transaction, int uid, string geoAdminLevel3)
        {
            ENError error;
            var res = CENBaseSetNoteGeoAdminLevel3(this, transaction, uid, geoAdminLevel3, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// Coordinates come back as plain doubles with no separate success flag, so the ENError is
        /// the only failure signal.
        /// </summary>
        public double GetNoteLatitude(int uid)
        {
            ENError error;
            var res = CENBaseGetNoteLatitude(this, uid, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public double GetNoteLongitude(int uid)
        {
            ENError error;
            var res = CENBaseGetNoteLongitude(this, uid, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public double GetNoteAltitude(int uid)
        {
            ENError error;
            var res = CENBaseGetNoteAltitude(this, uid, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// Returns DateTime.MinValue without a native call when not connected;
        /// GetResourceUpdatedDate below has no such check.
        /// </summary>
        public DateTime GetResourceCreatedDate(int uid)
        {
            if (!_connected) return DateTime.MinValue;

            ENError error;
            var date = CENBaseGetResourceCreatedDate(this, uid, out error);
            ExceptionManager.ThrowException(error);
            return date.DateTimeFromDouble();
        }

        public DateTime GetResourceUpdatedDate(int uid)
        {
            ENError error;
            var date = CENBaseGetResourceUpdatedDate(this, uid, out error);
            ExceptionManager.ThrowException(error);
            return date.DateTimeFromDouble();
        }

        public bool SetResourceCreatedDate(AutoTran tran, int uid, DateTime date)
        {
            ENError error;
            var res = CENBaseSetResourceCreatedDate(this, tran, uid, date.ToDouble(), out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetResourceUpdatedDate(AutoTran tran, int uid, DateTime date)
        {
            ENError error;
            var res = CENBaseSetResourceUpdatedDate(this, tran, uid, date.ToDouble(), out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// Resource dimension and duration setters pass plain ints inside the caller's transaction.
        /// </summary>
        public bool SetResourceWidth(AutoTran transaction, int uid, int width)
        {
            ENError error;
            var res = CENBaseSetResourceWidth(this, transaction, uid, width, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetResourceHeight(AutoTran transaction, int uid, int height)
        {
            ENError error;
            var res = CENBaseSetResourceHeight(this, transaction, uid, height, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetResourceDuration(AutoTran transaction, int uid, int duration)
        {
            ENError error;
            var res = CENBaseSetResourceDuration(this, transaction, uid, duration, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetResourceRecognition(AutoTran transaction, int uid, string recognition)
        {
            ENError error;
            var res = CENBaseSetResourceRecognition(this, transaction, uid, recognition, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// The native call returns nothing, so this method is void and relies on ThrowException
        /// alone.
        /// </summary>
        public void SetNotebookQuotaHit(AutoTran transaction, int uid)
        {
            ENError error;
            CENBaseSetNotebookQuotaHit(this, transaction, uid, out error);
            ExceptionManager.ThrowException(error);
        }

        /// <summary>
        /// Returns the native long unchanged.
        /// </summary>
        public long GetNotebookQuotaHit(int uid)
        {
            ENError error;
            var res = CENBaseGetNotebookQuotaHit(this, uid, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetResourceSourceURL(AutoTran transaction, int uid, string sourceUrl)
        {
            ENError error;
            var res = CENBaseSetResourceSourceURL(this, transaction, uid, sourceUrl, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public int GetResourceHeight(int uid)
        {
            ENError error;
            var res = CENBaseGetResourceHeight(this, uid, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public int GetResourceWidth(int uid)
        {
            ENError error;
            var res = CENBaseGetResourceWidth(this, uid, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public int GetResourceDuration(int uid)
        {
            ENError error;
            var res = CENBaseGetResourceDuration(this, uid, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// The recognition text pointer is converted only after the error check.
        /// </summary>
        public string GetResourceRecognition(int uid)
        {
            ENError error;
            var ptr = CENBaseGetResourceRecognition(this, uid, out error);
            ExceptionManager.ThrowException(error);
            return GetString(ptr);
        }

        public string GetResourceSourceURL(int uid)
        {
            ENError error;
            var ptr = CENBaseGetResourceSourceURL(this, uid, out error);
            ExceptionManager.ThrowException(error);
            return GetString(ptr);
        }

        /// <summary>
        /// Category membership comes back as a list of note uids.
        /// </summary>
        public bool GetCategoryNotes(int uid, out int[] notes)
        {
            ENError error;
            IntPtr ptr;
            int count;
            var res = CENBaseGetCategoryNotes(this, uid, out ptr, out count, out error);
            ExceptionManager.ThrowException(error);
            ArrayUtils.CreateArray(ptr, count, out notes, true);
            return res;
        }

        public bool GetQueryNotes(int uid, out int[] notes)
        {
            ENError error;
            IntPtr ptr;
            int count;
            var res = CENBaseGetQueryNotes(this, uid, out ptr, out count, out error);
            ExceptionManager.ThrowException(error);
            ArrayUtils.CreateArray(ptr, count, out notes, true);
            return res;
        }

        /// <summary>
        /// Returns null when the native call reports false; otherwise it converts the pointer, so
        /// callers can tell an absent value from an empty string.
        /// </summary>
        public string GetQueriesMd5()
        {
            ENError error;
            IntPtr ptr;
            var res = CENBaseGetQueriesMd5(this, out ptr, out error);
            ExceptionManager.ThrowException(error);

            return !res ? null : GetString(ptr);
        }

        /// <summary>
        /// Void native setter; only the ENError can signal failure.
        /// </summary>
        public void SetQueriesMd5(AutoTran tran, string md5)
        {
            ENError error;
            CENBaseSetQueriesMd5(this, tran, md5, out error);
            ExceptionManager.ThrowException(error);
        }

        public bool SetQueryQuery(AutoTran tran, int uid, string query)
        {
            ENError error;
            var res = CENBaseSetQueryQuery(this, tran, uid, query, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetParentQuery(AutoTran tran, int uid, int uidParent)
        {
            ENError error;
            var res = CENBaseSetParentQuery(this, tran, uid, uidParent, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// The subquery uids are sent with vuid.Length as the count, so null throws before any
        /// native call.
        /// </summary>
        public bool SetSubQueries(AutoTran tran, int uid, int[] vuid)
        {
            ENError error;
            var res = CENBaseSetSubQueries(this, tran, uid, vuid, vuid.Length, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool GetSubCategories(int uid, out int[] subCategories)
        {
            ENError error;
            IntPtr ptr;
            int count;
            var res = CENBaseGetSubCategories(this, uid, out ptr, out count, out error);
            ExceptionManager.ThrowException(error);
            ArrayUtils.CreateArray(ptr, count, out subCategories, true);
            return res;
        }

        public bool GetParentCategories(int uid, out int[] parentCategories)
        {
            ENError error;
            IntPtr ptr;
            int count;
            var res = CENBaseGetParentCategories(this, uid, out ptr, out count, out error);
            ExceptionManager.ThrowException(error);
            ArrayUtils.CreateArray(ptr, count, out parentCategories, true);
            return res;
        }

        /// <summary>
        /// Passes the tag first and the candidate subtag second to the circular-reference check and
        /// returns its one-byte bool.
        /// </summary>
        public bool CheckRecursiveTags(int uid, int subtag)
        {
            ENError error;
            var res = CENBaseCheckForCircularReference(this, uid, subtag, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// Returns the parent's uid as a plain int.
        /// </summary>
        public int GetParentCategory(int uid)
        {
            ENError error;
            var res = CENBaseGetParentCategory(this, uid, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public long GetQuotaHitDelta()
        {
            ENError error;
            var res = CENBaseGetQuotaHitDelta(this, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// The limit end is stored as a double and converted with DateTimeFromDouble.
        /// </summary>
        public DateTime GetAcctUploadLimitEnd()
        {
            ENError error;
            var date = CENBaseGetAcctUploadLimitEnd(this, out error);
            ExceptionManager.ThrowException(error);
            return date.DateTimeFromDouble();
        }

        public long GetAcctUploadLimit()
        {
            ENError error;
            var res = CENBaseGetAcctUploadLimit(this, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// The native int is cast to UserPrivilegeLevel without validation.
        /// </summary>
        public UserPrivilegeLevel GetUserPrivilegeLevel()
        {
            ENError error;
            var res = CENBaseGetUserPrivilegeLevel(this, out error);
            ExceptionManager.ThrowException(error);
            return (UserPrivilegeLevel)res;
        }

        public long GetSyncUploaded()
        {
            ENError error;
            var res = CENBaseGetSyncUploaded(this, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// Converts with ToStringUniFromBstr directly, not through GetString, so a conversion
        /// exception propagates instead of being logged and replaced by an empty string.
        /// </summary>
        public bool GetOldPassphrase(out string password)
        {
            IntPtr ptr;
            ENError error;

            var res = CENBaseGetOldPassphrase(this, out ptr, out error);
            ExceptionManager.ThrowException(error);
            password = ptr.ToStringUniFromBstr();
            return res;
        }


        /// <summary>
        /// Also uses ToStringUniFromBstr directly, after the error check.
        /// </summary>
        public bool GetOldPassphraseHint(out string hint)
        {
            IntPtr ptr;
            ENError error;

            var res = CENBaseGetOldPassphraseHint(this, out ptr, out error);
            ExceptionManager.ThrowException(error);
            hint = ptr.ToStringUniFromBstr();
            return res;
        }

        /// <summary>
        /// The hint is marshalled as ANSI because the import gives no MarshalAs, and no transaction
        /// is involved.
        /// </summary>
        public bool SetOldPassphraseHint(string value)
        {
            ENError error;

            var res = CENBaseSetOldPassphraseHint(this, value, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// Also sends an ANSI string outside any transaction.
        /// </summary>
        public bool SetOldPassword(string value)
        {
            ENError error;

            var res = CENBaseSetOldPassword(this, value, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetResourceAttachment(AutoTran transaction, int uid, bool isAttachment)
        {
            ENError error;
            var res = CENBaseSetResourceAttachment(this, transaction, uid, isAttachment, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// The overload without a transaction sends IntPtr.Zero in the transaction slot of the same
        /// native function.
        /// </summary>
        public bool SetResourceAttachment(int uid, bool isAttachment)
        {
            ENError error;
            var res = CENBaseSetResourceAttachment(this, IntPtr.Zero, uid, isAttachment, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// The native out flag is inverted before returning: if native code writes true, this
        /// returns false. The native bool result is ignored.
        /// </summary>
        public bool GetResourceAttachment(int uid)
        {
            ENError error;
            var isNotAttachment = false;
            CENBaseGetResourceAttachment(this, uid, out isNotAttachment, out error);
            ExceptionManager.ThrowException(error);
            return !isNotAttachment;
        }

        /// <summary>
        /// Convenience form that drops the success flag and returns only the title.
        /// </summary>
        public string GetNoteTitle(int uid)
        {
            string title;
            GetNoteTitle(uid, out title);
            return title;
        }

        /// <summary>
        /// The title is converted before the error check, so the out parameter is set before any
        /// exception is raised.
        /// </summary>
        public bool GetNoteTitle(int uid, out string title)
        {
            ENError error;
            IntPtr titlePtr;

            var res = CENBaseGetNoteTitle(this, uid, out titlePtr, out error);
            title = GetString(titlePtr);

            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetResourceMime(AutoTran tran, int uid, string mimeType)
        {
            ENError error;

            var res = CENBaseSetResourceMime(this, tran, uid, mimeType, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetNoteTitle(AutoTran tran, int uid, string title)
        {
            ENError error;

            var res = CENBaseSetNoteTitle(this, tran, uid, title, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }
        
        public bool GetNoteContent(int uid, out string content)
        {
            ENError error;
            IntPtr ptr;

            var res = CENBaseGetNoteContent(this, uid, out ptr, out error);
            content = GetString(ptr);

            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// Converts a native string pointer with ToStringUniFromBstr. Any exception is logged and
        /// turned into an empty string, so getters that use this never throw from the conversion
        /// itself.
        /// </summary>
        static string GetString(IntPtr ptr)
        {
            try
            {
                return ptr.ToStringUniFromBstr();
            }
            catch (Exception e)
            {
                Logging.Logger.Instance.Error(e);
                return "";
            }
        }

        public bool SetNoteContent(AutoTran tran, int uid, string content)
        {
            ENError error;

            var res = CENBaseSetNoteContent(this, tran, uid, content, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetNoteAuthor(AutoTran tran, int uid, string author)
        {
            ENError error;
            var res = CENBaseSetNoteAuthor(this, tran, uid, author, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// Returns null without a native call when not connected. The uid is passed as extra
        /// context to ThrowException, for example "Uid = 42".
        /// </summary>
        public string GetNoteAuthor(int uid)
        {
            if (!_connected) return null;
            ENError error;
            var ptr = CENBaseGetNoteAuthor(this, uid, out error);
            ExceptionManager.ThrowException(error, "Uid = " + uid);
            return GetString(ptr);
        }

        /// <summary>
        /// The source text is converted before the error check, like the other note string getters.
        /// </summary>
        public bool GetNoteSource(int uid, out string source)
        {
            ENError error;
            IntPtr bufferPointer;

            var res = CENBaseGetNoteSource(this, uid, out bufferPointer, out error);
            source = GetString(bufferPointer);

            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetNoteSource(AutoTran tran, int uid, string source)
        {
            ENError error;
            var res = CENBaseSetNoteSource(this, tran, uid, source, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool GetNoteSourceURL(int uid, out string url)
        {
            ENError error;
            IntPtr bufferPointer;

            var res = CENBaseGetNoteSourceURL(this, uid, out bufferPointer, out error);
            url = GetString(bufferPointer);


            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetNoteSourceURL(AutoTran tran, int uid, string url)
        {
            ENError error;
            var res = CENBaseSetNoteSourceURL(this, tran, uid, url, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool GetNoteSourceApp(int uid, out string app)
        {
            ENError error;
            IntPtr bufferPointer;

            var res = CENBaseGetNoteSourceApp(this, uid, out bufferPointer, out error);
            app = GetString(bufferPointer);


            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetNoteSourceApp(AutoTran tran, int uid, string app)
        {
            ENError error;
            var res = CENBaseSetNoteSourceApp(this, tran, uid, app, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// Notebook creation here takes no transaction at all.
        /// </summary>
        public int CreateLocalNotebook(string pszName)
        {
            ENError error;

            var res = CENBaseCreateLocalNotebook(this, pszName, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public int CreateSynchronizedNotebook(string name)
        {
            ENError error;

            var res = CENBaseCreateSynchronizedNotebook(this, name, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// Sort order and direction are fixed when the published notebook is created.
        /// </summary>
        public int CreatePublishedNotebook(string name, string uri, string description, NoteSortOrder order, bool ascending)
        {
            ENError error;

            var res = CENBaseCreatePublishedNotebook(this, name, uri, description, order, ascending, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }



        /// <summary>
        /// The description is converted after the error check.
        /// </summary>
        public bool GetNotebookDescription(int uid, out string retVal)
        {
            ENError error;
            IntPtr ptr;
            var res = CENBaseGetNotebookDescription(this, uid, out ptr, out error);
            ExceptionManager.ThrowException(error);

            retVal = GetString(ptr);

            return res;
        }

        public int GetNotebookNotesCount(int uid)
        {
            ENError error;
            var res = CENBaseGetNotebookNotesCount(this, uid, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }
        
        /// <summary>
        /// Same buffer-and-count conversion, for the notebook's older notes.
        /// </summary>
        public bool GetNotebookOldNotes(int uid, out int[] retVal)
        {
            ENError error;
            IntPtr ptr;
            int count;
            var res = CENBaseGetNotebookOldNotes(this, uid, out ptr, out count, out error);
            ExceptionManager.ThrowException(error);
            ArrayUtils.CreateArray(ptr, count, out retVal, true);
            return res;
        }

        public bool GetNotebookPublishingURI(int uid, out string retVal)
        {
            ENError error;
            IntPtr ptr;
            var res = CENBaseGetNotebookPublishingURI(this, uid, out ptr, out error);
            ExceptionManager.ThrowException(error);

            retVal = GetString(ptr);

            return res;
        }

        /// <summary>
        /// ascending starts as false because the import takes it by ref; sortOrder is filled as a
        /// plain out.
        /// </summary>
        public void GetNotebookSorting(int uid, out NoteSortOrder sortOrder, out bool ascending)
        {
            ascending = false;
            ENError error;

            CENBaseGetNotebookSorting(this, uid, out sortOrder, ref ascending, out error);
            ExceptionManager.ThrowException(error);
        }

        public int GetNotebookType(int uid)
        {
            ENError error;
            var res = CENBaseGetNotebookType(this, uid, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// The NotebookFlags value is cast to int for the native call.
        /// </summary>
        public bool SetNotebookType(AutoTran tran, int uid, NotebookFlags flags)
        {
            ENError error;
            var res = CENBaseSetNotebookType(this, tran, uid, (int)flags, out error);
            ExceptionManager.ThrowException(error);

            return res;
        }

        /// <summary>
        /// The order is cast from int to NoteSortOrder before the error check, so both out values
        /// are set even if ThrowException then throws.
        /// </summary>
        public void GetNotebookSortingFromFlags(NotebookFlags flags, out NoteSortOrder order, out bool ascending)
        {
            ENError error;
            int o;
            CENBaseGetNotebookSortingFromFlags(this, flags, out o, out ascending, out error);
            order = (NoteSortOrder)o;
            ExceptionManager.ThrowException(error);
        }

        public int GetDefaultNotebook()
        {
            ENError error;
            var res = CENBaseGetDefaultNotebook(this, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// Convenience form that drops the success flag.
        /// </summary>
        public string GetResourceCameraMake(int uid)
        {
            string res;
            GetResourceCameraMake(uid, out res);
            return res;
        }

        public bool GetResourceCameraMake(int uid, out string cameraMake)
        {
            ENError error;
            IntPtr ptr;

            var res = CENBaseGetResourceCameraMake(this, uid, out ptr, out error);
            ExceptionManager.ThrowException(error);

            cameraMake = GetString(ptr);

            return res;
        }

        public DateTime GetResourceTimestamp(int uid)
        {
            ENError error;
            var date = CENBaseGetResourceTimestamp(this, uid, out error);
            ExceptionManager.ThrowException(error);
            return date.DateTimeFromDouble();
        }

        /// <summary>
        /// The native call returns void, so the model string and the ENError are the only results.
        /// </summary>
        public string GetResourceCameraModel(int uid)
        {
            ENError error;
            IntPtr ptr;
            CENBaseGetResourceCameraModel(this, uid, out ptr, out error);
            ExceptionManager.ThrowException(error);
            return GetString(ptr);
        }

        public string GetResourceRecoType(int uid)
        {
            ENError error;
            IntPtr ptr;
            CENBaseGetResourceRecoType(this, uid, out ptr, out error);
            ExceptionManager.ThrowException(error);
            return GetString(ptr);
        }

        public string GetResourceFileName(int uid)
        {
            ENError error;
            IntPtr ptr;
            CENBaseGetResourceFileName(this, uid, out ptr, out error);
            ExceptionManager.ThrowException(error);

            return GetString(ptr);
        }

        public bool SetNotebookDescription(AutoTran tran, int uid, string description)
        {
            ENError error;
            var res = CENBaseSetNotebookDescription(this, tran, uid, description, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetNotebookPublishingURI(AutoTran tran, int uid, string uri)
        {
            ENError error;

            var res = CENBaseSetNotebookPublishingURI(this, tran, uid, uri, out error);
            ExceptionManager.ThrowException(error);

            return res;
        }

        public bool SetNotebookSorting(AutoTran tran, int uid, NoteSortOrder order, bool ascending)
        {
            ENError error;
            var res = CENBaseSetNotebookSorting(this, tran, uid, order, ascending, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetDefaultNotebook(AutoTran tran, int uid)
        {
            ENError error;
            var res = CENBaseSetDefaultNotebook(this, tran, uid, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetResourceTimestamp(AutoTran tran, int uid, DateTime date)
        {
            ENError error;
            var res = CENBaseSetResourceTimestamp(this, tran, uid, date.ToDouble(), out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetResourceCameraMake(AutoTran tran, int uid, string cameraMake)
        {
            ENError error;

            var res = CENBaseSetResourceCameraMake(this, tran, uid, cameraMake, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetResourceCameraModel(AutoTran tran, int uid, string cameraModel)
        {
            ENError error;

            var res = CENBaseSetResourceCameraModel(this, tran, uid, cameraModel, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetResourceRecoType(AutoTran tran, int uid, string recoType)
        {
            ENError error;

            var res = CENBaseSetResourceRecoType(this, tran, uid, recoType, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetResourceFileName(AutoTran tran, int uid, string fileName)
        {
            ENError error;

            var res = CENBaseSetResourceFileName(this, tran, uid, fileName, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// Both strings are converted before the error check, so both outs are set before any
        /// exception.
        /// </summary>
        public bool GetUserNameAndPassword(out string userName, out string password)
        {
            IntPtr userPtr, passwordPtr;
            ENError error;

            var res = CENBaseGetUserNameAndPassword(this, out userPtr, out passwordPtr, out error);
            userName = GetString(userPtr);
            password = GetString(passwordPtr);

            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetUserNameAndPassword(string userName, string password)
        {
            ENError error;
            var res = CENBaseSetUserNameAndPassword(this, userName, password, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// Note uids are sent with vuid.Length as the count; null throws NullReferenceException.
        /// </summary>
        public bool SetCategoryNotes(AutoTran tran, int uid, int[] vuid)
        {
            ENError error;
            var res = CENBaseSetCategoryNotes(this, tran, uid, vuid, vuid.Length, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool AddCategoryNotes(AutoTran tran, int uid, int[] vuid)
        {
            ENError error;
            var res = CENBaseAddCategoryNotes(this, tran, uid, vuid, vuid.Length, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool DelCategoryNotes(AutoTran tran, int uid, int[] vuid)
        {
            ENError error;
            var res = CENBaseDelCategoryNotes(this, tran, uid, vuid, vuid.Length, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetParentCategory(AutoTran tran, int uid, int uidNewParent)
        {
            ENError error;
            var res = CENBaseSetParentCategory(this, tran, uid, uidNewParent, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetSubCategories(AutoTran tran, int uid, int[] vuid)
        {
            ENError error;
            var res = CENBaseSetSubCategories(this, tran, uid, vuid, vuid.Length, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// Removes the subcategories of one category; no uid list is sent.
        /// </summary>
        public bool DelSubCategories(AutoTran tran, int uid)
        {
            ENError error;
            var res = CENBaseDelSubCategories(this, tran, uid, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool AddSubCategory(AutoTran tran, int uid, int uidSubCategory)
        {
            ENError error;

            var res = CENBaseAddSubCategory(this, tran, uid, uidSubCategory, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetSavedSearch(AutoTran tran, int uid, string query)
        {
            ENError error;
            var res = CENBaseSetSavedSearch(this, tran, uid, query, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// Converts the query pointer and returns the native bool; the count and format values
        /// received from native code are not passed on.
        /// </summary>
        public bool GetSavedSearch(int uid, out string query)
        {
            ENError error;
            IntPtr ptr;
            int count, format;
            var res = CENBaseGetSavedSearch(this, uid, out ptr, out count, out format, out error);
            query = GetString(ptr);
            return res;
        }

        /// <summary>
        /// The only wrapper that rejects a null transaction up front with ArgumentNullException.
        /// Its error check passes null and false as extra arguments.
        /// </summary>
        public bool UpdateNoteContentAttributes(AutoTran tran, int uid)
        {
            if (tran == null)
                throw new ArgumentNullException("tran", "Transaction can't be null.");

            ENError error;
            var res = CENBaseUpdateNoteContentAttributes(this, tran, uid, out error);
            ExceptionManager.ThrowException(error, null, false);
            return res;
        }

        public int GetNoteResourcesCount(int uid)
        {
            ENError error;
            var res = CENBaseGetNoteResourcesCount(this, uid, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        #region Notebook notes
        /// <summary>
        /// The note uids are sent with notes.Length as the count inside the caller's transaction.
        /// </summary>
        public bool DeleteNotebookNotes(AutoTran tran, int uid, int[] notes)
        {
            ENError error;
            var res = CENBaseDelNotebookNotes(this, tran, uid, notes, notes.Length, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        #endregion

        #region Ads

        /// <summary>
        /// Overload without a transaction; the AutoTran overload below calls the WithinTransaction
        /// import.
        /// </summary>
        public bool GetAds(out int[] ads)
        {
            IntPtr retVal;
            int count;
            ENError error;
            var res = CENBaseGetAds(this, out retVal, out count, out error);
            ExceptionManager.ThrowException(error);
            ArrayUtils.CreateArray(retVal, count, out ads, true);
            return res;            
        }

        public bool GetAds(AutoTran tran, out int[] ads)
        {
            IntPtr retVal;
            int count;
            ENError error;
            var res = CENBaseGetAdsWithinTransaction(this, tran, out retVal, out count, out error);
            ExceptionManager.ThrowException(error);
            ArrayUtils.CreateArray(retVal, count, out ads, true);
            return res;
        }

        public int GetAdsCount()
        {
            ENError error;
            var count = CENBaseGetAdsCount(this, out error);
            ExceptionManager.ThrowException(error);
            return count;
        }

        public int GetAdsCount(AutoTran tran)
        {
            ENError error;
            var count = CENBaseGetAdsCountWithinTransaction(this, tran, out error);
            ExceptionManager.ThrowException(error);
            return count;
        }

        public bool IsAd(int uid)
        {
            ENError error;
            var res = CENBaseIsAd(this, uid, out error);
            ExceptionManager.ThrowException(error);

            return res;
        }

        /// <summary>
        /// Batch ad delete; uids.Length is read, so null input throws.
        /// </summary>
        public int DeleteAds(AutoTran tran, int[] uids)
        {

            ENError error;
            int res = CENBaseDeleteAds(this, tran, uids, uids.Length, out error);
            ExceptionManager.ThrowException(error);

            return res;
        }

        public bool DeleteAllAds(AutoTran tran)
        {
            ENError error;
            var success = CENBaseDeleteAllAds(this, tran, out error);
            ExceptionManager.ThrowException(error);

            return success;
        }

        public bool SetAdsLastSyncTime(DateTime date)
        {
            ENError error;
            bool res = CENBaseSetAdsLastSyncTime(this, date.ToDouble(), out error);
            ExceptionManager.ThrowException(error);

            return res;
        }

        public bool SetAdsLastSyncTime(AutoTran tran, DateTime date)
        {
            ENError error;
            bool res = CENBaseSetAdsLastSyncTimeWithinTransaction(this, tran, date.ToDouble(), out error);
            ExceptionManager.ThrowException(error);

            return res;
        }

        public DateTime GetAdsLastSyncTime()
        {
            ENError error;
            double res = CENBaseGetAdsLastSyncTime(this, out error);
            ExceptionManager.ThrowException(error);
            return res.DateTimeFromDouble();
        }

        public DateTime GetAdsLastSyncTime(AutoTran tran)
        {
            ENError error;
            double res = CENBaseGetAdsLastSyncTimeWithinTransaction(this, tran, out error);
            ExceptionManager.ThrowException(error);
            return res.DateTimeFromDouble();
        }

        /// <summary>
        /// Without a transaction parameter this calls the plain import, not one given a null
        /// transaction.
        /// </summary>
        public bool SetAdId(int uid, int id)
        {
            ENError error;
            var res = CENBaseSetAdId(this, uid, id, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetAdId(AutoTran tran, int uid, int id)
        {
            ENError error;
            var res = CENBaseSetAdIdWithinTransaction(this, tran, uid, id, out error);
            ExceptionManager.ThrowException(error);

            return res;
        }

        public int GetAdId(int uid)
        {
            ENError error;
            var id = CENBaseGetAdId(this, uid, out error);
            ExceptionManager.ThrowException(error);
            return id;
        }

        public bool SetAdWidth(int uid, int width)
        {
            ENError error;
            var res = CENBaseSetAdWidth(this, uid, width, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetAdWidth(AutoTran tran, int uid, int width)
        {
            ENError error;
            var res = CENBaseSetAdWidthWithinTransaction(this, tran, uid, width, out error);
            ExceptionManager.ThrowException(error);

            return res;
        }

        public int GetAdWidth(int uid)
        {
            ENError error;
            var width = CENBaseGetAdWidth(this, uid, out error);
            ExceptionManager.ThrowException(error);
            return width;
        }

        public bool SetAdHeight(int uid, int height)
        {
            ENError error;
            var res = CENBaseSetAdHeight(this, uid, height, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetAdHeight(AutoTran tran, int uid, int height)
        {
            ENError error;
            var res = CENBaseSetAdHeightWithinTransaction(this, tran, uid, height, out error);
            ExceptionManager.ThrowException(error);

            return res;
        }

        public int GetAdHeight(int uid)
        {
            ENError error;
            var height = CENBaseGetAdHeight(this, uid, out error);
            ExceptionManager.ThrowException(error);
            return height;
        }

        public bool SetAdDisplaySeconds(int uid, int displaySeconds)
        {
            ENError error;
            var res = CENBaseSetAdDisplaySeconds(this, uid, displaySeconds, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetAdDisplaySeconds(AutoTran tran, int uid, int displaySeconds)
        {
            ENError error;
            var res = CENBaseSetAdDisplaySecondsWithinTransaction(this, tran, uid, displaySeconds, out error);
            ExceptionManager.ThrowException(error);

            return res;
        }

        public int GetAdDisplaySeconds(int uid)
        {
            ENError error;
            var displaySeconds = CENBaseGetAdDisplaySeconds(this, uid, out error);
            ExceptionManager.ThrowException(error);
            return displaySeconds;
        }

        public bool SetAdAdvertiserName(int uid, string name)
        {
            ENError error;
            var res = CENBaseSetAdAdvertiserName(this, uid, name, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetAdAdvertiserName(AutoTran tran, int uid, string name)
        {
            ENError error;
            var res = CENBaseSetAdAdvertiserNameWithinTransaction(this, tran, uid, name, out error);
            ExceptionManager.ThrowException(error);

            return res;
        }

        /// <summary>
        /// On success the name is returned without looking at the ENError. On failure
        /// ThrowException decides, and if it does not throw, an empty string is returned.
        /// </summary>
        public string GetAdAdvertiserName(int uid)
        {
            ENError error;
            IntPtr ptr;

            if (CENBaseGetAdAdvertiserName(this, uid, out ptr, out error))
            {
                string name = GetString(ptr);
                return name;
            }

            ExceptionManager.ThrowException(error);
            return string.Empty;
        }

        public bool SetAdDestinationUrl(int uid, string url)
        {
            ENError error;
            var res = CENBaseSetAdDestinationUrl(this, uid, url, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetAdDestinationUrl(AutoTran tran, int uid, string url)
        {
            ENError error;
            var res = CENBaseSetAdDestinationUrlWithinTransaction(this, tran, uid, url, out error);
            ExceptionManager.ThrowException(error);

            return res;
        }

        /// <summary>
        /// Same success-first pattern as GetAdAdvertiserName: an empty string, not null, when the
        /// call fails without throwing.
        /// </summary>
        public string GetAdDestinationUrl(int uid)
        {
            ENError error;
            IntPtr ptr;

            if (CENBaseGetAdDestinationUrl(this, uid, out ptr, out error))
            {
                string url = GetString(ptr);
                return url;
            }

            ExceptionManager.ThrowException(error);
            return string.Empty;
        }

        public bool SetAdImageUrl(int uid, string url)
        {
            ENError error;
            var res = CENBaseSetAdImageUrl(this, uid, url, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetAdImageUrl(AutoTran tran, int uid, string url)
        {
            ENError error;
            var res = CENBaseSetAdImageUrlWithinTransaction(this, tran, uid, url, out error);
            ExceptionManager.ThrowException(error);

            return res;
        }

        public string GetAdImageUrl(int uid)
        {
            ENError error;
            IntPtr ptr;

            if (CENBaseGetAdImageUrl(this, uid, out ptr, out error))
            {
                string url = GetString(ptr);
                return url;
            }

            ExceptionManager.ThrowException(error);
            return string.Empty;
        }

        /// <summary>
        /// Null or empty data is rejected with an exception before any allocation. The bytes are
        /// copied into a CoTaskMem buffer; 300 bytes allocate 1 × 300 bytes, since a byte has size
        /// 1.
        /// </summary>
        public bool SetAdImageData(int uid, byte[] data)
        {
            if(data == null || data.Length == 0)
                throw new EvernoteException("Data can't be empty");

            ENError error;
            var res = false;

            var buffer = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(byte)) * data.Length);
            Marshal.Copy(data, 0, buffer, data.Length);
            // The buffer is freed in finally, so it is released even if the native call throws;
            // the ENError is checked only after that.
            try
            {
                res = CENBaseSetAdImageData(this, uid, buffer, data.Length, out error);
            }
            finally
            {
                if (buffer != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(buffer);
            }
            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// Same copy, call and free sequence as SetAdImageData, calling the transaction-bound
        /// import.
        /// </summary>
        public bool SetAdImageData(AutoTran tran, int uid, byte[] data)
        {
            if (data == null || data.Length == 0)
                throw new EvernoteException("Data can't be empty");

            ENError error;
            var res = false;

            var buffer = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(byte)) * data.Length);
            Marshal.Copy(data, 0, buffer, data.Length);
            try
            {
                res = CENBaseSetAdImageDataWithinTransaction(this, tran, uid, buffer, data.Length, out error);
            }
            finally
            {
                if (buffer != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(buffer);
            }
            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// The image bytes come back through the buffer-and-count pair and become a byte[].
        /// </summary>
        public bool GetAdImageData(int uid, out byte[] data)
        {
            IntPtr retVal;
            int count;
            ENError error;
            var res = CENBaseGetAdImageData(this, uid, out retVal, out count, out error);
            ExceptionManager.ThrowException(error);
            ArrayUtils.CreateArray(retVal, count, out data, true);
            return res;
        }

        public bool SetAdImageType(int uid, string type)
        {
            ENError error;
            var res = CENBaseSetAdImageType(this, uid, type, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetAdImageType(AutoTran tran, int uid, string type)
        {
            ENError error;
            var res = CENBaseSetAdImageTypeWithinTransaction(this, tran, uid, type, out error);
            ExceptionManager.ThrowException(error);

            return res;
        }

        /// <summary>
        /// Returns an empty string when the native call fails without ThrowException throwing.
        /// </summary>
        public string GetAdImageType(int uid)
        {
            ENError error;
            IntPtr ptr;

            if (CENBaseGetAdImageType(this, uid, out ptr, out error))
            {
                string type = GetString(ptr);
                return type;
            }

            ExceptionManager.ThrowException(error);
            return string.Empty;
        }

        public bool SetAdScore(int uid, double score)
        {
            ENError error;
            var res = CENBaseSetAdScore(this, uid, score, out error);

            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// Returns the native deleted flag after the error check.
        /// </summary>
        public bool IsDeletedNote(int uid)
        {
            ENError error;
            var res = CENBaseIsDeletedNote(this, uid, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        public bool SetAdScore(AutoTran tran, int uid, double score)
        {
            ENError error;
            var res = CENBaseSetAdScoreWithinTransaction(this, tran, uid, score, out error);
            ExceptionManager.ThrowException(error);

            return res;
        }

        /// <summary>
        /// On success the score is returned at once. Otherwise the error is checked, and if no
        /// exception is raised, the value native code left in score is returned; it starts at 0.
        /// </summary>
        public double GetAdScore(int uid)
        {
            ENError error;
            double score = 0d;
            if (CENBaseGetAdScore(this, uid, out score, out error))
                return score;
            ExceptionManager.ThrowException(error);
            return score;
        }

        /// <summary>
        /// Private, so only code inside this class can set the impression time.
        /// </summary>
        bool SetAdImpressionTime(int uid, int time)
        {
            ENError error;
            var res = CENBaseSetAdImpressionTime(this, uid, time, out error);
            ExceptionManager.ThrowException(error);

            return res;
        }

        /// <summary>
        /// Private twin that runs inside a transaction.
        /// </summary>
        bool SetAdImpressionTime(AutoTran tran, int uid, int time)
        {
            ENError error;
            var res = CENBaseSetAdImpressionTimeWithinTransaction(this, tran, uid, time, out error);
            ExceptionManager.ThrowException(error);

            return res;
        }

        public int GetAdImpressionTime(int uid)
        {
            ENError error;
            var time = CENBaseGetAdImpressionTime(this, uid, out error);
            ExceptionManager.ThrowException(error);
            return time;
        }

        /// <summary>
        /// Reads the impression time through the transaction-bound import.
        /// </summary>
        public int GetAdImpressionTime(AutoTran tran, int uid)
        {
            ENError error;
            var time = CENBaseGetAdImpressionTimeWithinTransaction(this, tran, uid, out error);
            ExceptionManager.ThrowException(error);
            return time;
        }

        public bool SetAdImpressionCount(int uid, int count)
        {
            ENError error;
            var res = CENBaseSetAdImpressionCount(this, uid, count, out error);
            ExceptionManager.ThrowException(error);

            return res;
        }

        public bool SetAdImpressionCount(AutoTran tran, int uid, int count)
        {
            ENError error;
            var res = CENBaseSetAdImpressionCountWithinTransaction(this, tran, uid, count, out error);
            ExceptionManager.ThrowException(error);

            return res;
        }

        public int GetAdImpressionCount(int uid)
        {
            ENError error;
            var count = CENBaseGetAdImpressionCount(this, uid, out error);
            ExceptionManager.ThrowException(error);
            return count;
        }

        public int GetAdImpressionCount(AutoTran tran, int uid)
        {
            ENError error;
            var count = CENBaseGetAdImpressionCountWithinTransaction(this, tran, uid, out error);
            ExceptionManager.ThrowException(error);

            return count;
        }
        #endregion

        public int GetNotebooksCount()
        {
            ENError error;
            var count=CENBaseGetNotebooksCount(this, out error);
            ExceptionManager.ThrowException(error);
            return count;
        }

        public bool SetCacheSize(int cache)
        {
            return ExecSQL("PRAGMA cache_size = " + cache);
        }

        /// <summary>
        /// Discards the error text and returns only success.
        /// </summary>
        public bool ExecSQL(string sql)
        {
            string error;
            return ExecSQL(sql, out error);
        }

        /// <summary>
        /// error stays null on success. On failure the native error pointer is converted with
        /// GetString and false is returned; no exception is raised on either path.
        /// </summary>
        public bool ExecSQL(string sql, out string error)
        {
            error = null;
            IntPtr ptrError;
            if (!CENBaseExecSQL(this, sql, out ptrError))
            {
                error = GetString(ptrError);
                return false;
            }

            return true;
        }

        #endregion

        /// <summary>
        /// A uid of zero or less returns RecoStatus.None without calling native code.
        /// </summary>
        public RecoStatus GetNoteRecoStatus(int uid)
        {
            if (uid <= 0)
                return RecoStatus.None;

            ENError error;
            var result = CENBaseGetNoteRecoStatus(this, uid, out error);
            ExceptionManager.ThrowException(error);

            return result;
        }

        /// <summary>
        /// Returns the native unsigned limit unchanged after the error check.
        /// </summary>
        public uint GetMaxNoteSizeFree()
        {
            ENError error;
            var result = CENBaseGetMaxNoteSizeFree(this, out error);
            ExceptionManager.ThrowException(error);

            return result;
        }
        public uint GetMaxNoteSizePremium()
        {
            ENError error;
            var result = CENBaseGetMaxNoteSizePremium(this, out error);
            ExceptionManager.ThrowException(error);

            return result;
        }

        /// <summary>
        /// Takes a resource id and returns the uint id from native code unchanged.
        /// </summary>
        public uint GetResourceNote(uint resourceId)
        {
            ENError error;
            var result = CENBaseGetResourceNote(this, resourceId, out error);
            ExceptionManager.ThrowException(error);

            return result;
        }

        /// <summary>
        /// Each read calls native code; the value is not cached.
        /// </summary>
        public int ActiveNotesCount
        {
            get
            {
                ENError error;
                var res = CENBaseGetActiveNotesCount(this, out error);
                ExceptionManager.ThrowException(error);
                return res;
            }
        }

        /// <summary>
        /// Each Aid property makes one native call per read and returns the int as is.
        /// </summary>
        public int AidContent
        {
            get
            {
                ENError error;
                var res = CENBaseAidContent(this, out error);
                ExceptionManager.ThrowException(error);
                return res;
            }
        }

        public int AidNotebook
        {
            get
            {
                ENError error;
                var res = CENBaseAidNotebook(this, out error);
                ExceptionManager.ThrowException(error);
                return res;
            }
        }

        public int AidCategory
        {
            get
            {
                ENError error;
                var res = CENBaseAidCategory(this, out error);
                ExceptionManager.ThrowException(error);
                return res;
            }
        }

        public int AidResources
        {
            get
            {
                ENError error;
                var res = CENBaseAidResources(this, out error);
                ExceptionManager.ThrowException(error);
                return res;
            }
        }

        public int AidDateCreated
        {
            get
            {
                ENError error;
                var res = CENBaseAidDateCreated(this, out error);
                ExceptionManager.ThrowException(error);
                return res;
            }
        }

        public int AidResourceData
        {
            get
            {
                ENError error;
                var res = CENBaseAidResourceData(this, out error);
                ExceptionManager.ThrowException(error);
                return res;
            }
        }

        /// <summary>
        /// A read-only property despite its method-like name; each read calls native code and
        /// converts the pointer before checking the error.
        /// </summary>
        public string GetUserEmailAddress
        {
            get
            {
                ENError error;
                IntPtr ptr;
                CENBaseGetUserEmailAddress(this, out ptr, out error);
                var res = GetString(ptr);
                ExceptionManager.ThrowException(error);
                return res;
            }
        }

        /// <summary>
        /// Same shape as GetUserEmailAddress, calling the incoming-address import.
        /// </summary>
        public string GetUserIcomingEmailAddress
        {
            get
            {
                ENError error;
                IntPtr ptr;
                CENBaseGetUserIncomingEmailAddress(this, out ptr, out error);
                var res = GetString(ptr);
                ExceptionManager.ThrowException(error);
                return res;
            }
        }

        /// <summary>
        /// Null or empty input returns 0 without a native call. The call goes to the static
        /// MailNotes import, and the error check passes false as an extra argument.
        /// </summary>
        public int MailNotes(int[] notes)
        {
            if (notes == null || notes.Length == 0)
                return 0;

            ENError error;
            var res = MailNotes(this, notes, notes.Length, out error);
            ExceptionManager.ThrowException(error, false);
            return res;
        }

        /// <summary>
        /// Empty input sets retVal to an empty string and returns false. Otherwise cb.SetCallbacks
        /// runs before cb is passed to native code as an IntPtr, so a null cb throws there.
        /// </summary>
        public bool PrepareNotesForPrinting(int[] notes, int printedWidth, out string retVal, UrlGeneratingCallback cb)
        {
            if (notes == null || notes.Length == 0)
            {
                retVal = "";
                return false;
            }

            cb.SetCallbacks();
            ENError error;
            IntPtr ptr;
            var res = PrintNotes(this, notes, notes.Length, printedWidth, out ptr, cb, out error);
            // The printable output is converted before the error check, so retVal is set even when
            // the check throws.
            retVal = GetString(ptr);
            ExceptionManager.ThrowException(error, false);
            return res;
        }

        /// <summary>
        /// Empty or null notes return false before any native call; otherwise the callbacks are
        /// forwarded for the HTML export.
        /// </summary>
        public bool ExportNotesToHtml(string filename, int[] notes, ExportImportStartFinish start, ExportImportStartFinish finish, ExportImportProgress progress)
        {
            if (notes == null || notes.Length == 0)
                return false;

            ENError error;
            var res = ExportNotesToHtml(this, filename, notes, notes.Length, start, finish, progress, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// Same guard and forwarding as ExportNotesToHtml, calling the MHT import.
        /// </summary>
        public bool ExportNotesToMht(string filename, int[] notes, ExportImportStartFinish start, ExportImportStartFinish finish, ExportImportProgress progress)
        {
            if (notes == null || notes.Length == 0)
                return false;

            ENError error;
            var res = ExportNotesToMht(this, filename, notes, notes.Length, start, finish, progress, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// Wraps the one-byte bool import.
        /// </summary>
        public bool NoteSyncRequired(int uid)
        {
            ENError error;
            var res = CENBaseNoteSyncRequired(this, uid, out error);
            ExceptionManager.ThrowException(error);
            return res;
        }

        /// <summary>
        /// Both tran and notes must be non-null, or an ArgumentNullException is thrown. An empty
        /// array returns false before any allocation.
        /// </summary>
        public bool SetNotebookNotes(AutoTran tran, int notebookId, int[] notes)
        {
            if (tran == null)
                throw new ArgumentNullException("tran");
            if (notes == null)
                throw new ArgumentNullException("notes");

            var count = notes.Length;
            if (count == 0)
                return false;

            // The ints are copied into a CoTaskMem buffer because the import takes an IntPtr; for
            // 3 notes that is 4 × 3 = 12 bytes.
            var ptr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(int)) * count);
            Marshal.Copy(notes, 0, ptr, count);

            ENError error;
            bool res;
            try
            {
                res = CENBaseSetNotebookNotes(this, tran, notebookId, ptr, count, out error);
            }
            finally
            {
                // The buffer is freed in finally even if the native call throws, and the ENError
                // is checked only after it has been freed.
                Marshal.FreeCoTaskMem(ptr);
            }
            ExceptionManager.ThrowException(error);
            return res;
        }
    }
}

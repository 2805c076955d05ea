/*
 * Merges notes by id through native code and logs any resulting error instead of throwing it, so
 * callers only ever see the returned integer.
 */
using System;
using System.Runtime.InteropServices;
using Evernote.Common.Logging;
using Evernote.Core.Base;
using Evernote.Core.Exceptions;

namespace Evernote.Core.NativeObjects
{
	public class ENMergeWrapper : NativeObject
	{
		[DllImport("Evernote.NativeCore.dll")]
		private static extern int MergeNotes(IntPtr enBase, IntPtr autoTran, int[] ids, 
			int count, bool deleteNotes, out ENError error);

		public int MergeNotes(ENBase enBase, AutoTran tran, int[] notesToMerge, bool deleteNotes)
		{
			var returnValue = 0;
			
			try
			{
				ENError error;
				// returnValue is assigned before ThrowException runs, so a reported error still
				// returns the native result; a null notesToMerge fails on Length before the call
				// and returns 0.
				returnValue = MergeNotes(enBase, tran, notesToMerge, notesToMerge.Length, deleteNotes, out error);
				ExceptionManager.ThrowException(error);
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
			return returnValue;
		}
	}
}

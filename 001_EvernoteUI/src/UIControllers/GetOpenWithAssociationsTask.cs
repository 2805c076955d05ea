/*
 * Looks up open-with options for each distinct extension and returns them as a table keyed by
 * extension, or null if no extensions were given or any lookup throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Evernote.Common.Logging;
using Evernote.Core.TaskProcessorCore;
using Evernote.UI.Entities;

namespace Evernote.UI.UIControllers
{
	public class GetOpenWithAssociationsTask : Task
	{
		private readonly IEnumerable<string> _extenstions;

		public GetOpenWithAssociationsTask(IEnumerable<string> extenstions)
		{
			_extenstions = extenstions;
		}

		protected override object ExecuteInternal()
		{
			try
			{
	            if (_extenstions == null)
	            {
	                return null;
	            }

				var recordTable = new Hashtable();
				var openWith = new OpenWith();

				foreach (var extenstion in _extenstions)
				{
					// Duplicates are looked up once. Key matching is case-sensitive, so ".PDF" and
					// ".pdf" are looked up separately.
					if (!recordTable.ContainsKey(extenstion))
					{
						recordTable[extenstion] = openWith.GetOpenWithOptions(extenstion);
					}
				}

				return recordTable;
			}
			catch (Exception ex)
			{
				// An exception discards any partial table. The error is only logged, and null is
				// returned.
				Logger.Instance.Error(ex);
			}

			return null;
		}

	}
}

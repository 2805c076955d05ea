/*
 * COM-visible enum; its members' implicit values 0 to 4 depend on their order.
 */
using System;
using System.Runtime.InteropServices;

namespace Evernote.Core.ImportExport.OneNoteSupport
{
  [Guid("97CB5BF9-BF0C-47E5-A9BB-6B189BCA3C25")]
  public enum HierarchyScope
  {
    hsSelf,
    hsChildren,
    hsNotebooks,
    hsSections,
    hsPages
  }
}

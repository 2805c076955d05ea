/*
 * COM-visible enum whose implicit values 0 to 3 are its interop values.
 */
using System;
using System.Runtime.InteropServices;

namespace Evernote.Core.ImportExport.OneNoteSupport
{
  [Guid("65D0EDAB-9D2F-479C-81C2-E0B481734320")]
  public enum CreateFileType
  {
    cftNone,
    cftNotebook,
    cftFolder,
    cftSection
  }
}

/*
 * Sequential struct carrying one notebook's data between managed and native code, so the field
 * order and types form the native layout and must not be reordered.
 */
using System;
using System.Runtime.InteropServices;

namespace Evernote.Core.Entities
{
  /// <summary>
  /// Данные обмена между кодом на C++ и c#
  /// </summary>
  /// <seealso cref="Evernote.Core.Entities.Notebook.MarshalNotebookInfoInternal(Evernote.Core.Entities.NotebookInfoInternal)">Notebook.MarshalNotebookInfoInternal</seealso>
  /// <seealso cref="Evernote.Core.Entities.Notebook.UnmarshalRootNotebookInfoInternal">Notebook.UnmarshalRootNotebookInfoInternal</seealso>
  /// <seealso cref="Evernote.Core.Entities.Notebook.UnmarshalNotebookInfoInternal(Evernote.Core.Entities.NotebookInfoInternal,System.Boolean)">Notebook.UnmarshalNotebookInfoInternal</seealso>
  [StructLayout(LayoutKind.Sequential)]
  internal struct NotebookInfoInternal
  {
    //RootNotebook
    public int Uid;
    /// <summary>
    /// Marshalled as its underlying int.
    /// </summary>
    public NotebookFlags NotebookFlags;
    /// <summary>
    /// Strings are marshalled as COM BSTRs.
    /// </summary>
    [MarshalAs(UnmanagedType.BStr)]
    public string DisplayName;
    [MarshalAs(UnmanagedType.BStr)]
    public string PublishingUrl;
    [MarshalAs(UnmanagedType.BStr)]
    public string Description;
    /// <summary>
    /// Marshalled as one byte rather than the default four-byte BOOL.
    /// </summary>
    [MarshalAs(UnmanagedType.I1)]
    public bool IsDefault;

    //Notebook
    public IntPtr Notes;
    public int NotesCount;
  }
}

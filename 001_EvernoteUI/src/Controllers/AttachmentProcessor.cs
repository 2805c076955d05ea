/*
 * Decides which attached files get custom handling and turns them into note content.
 * ShouldBeCustomProcessed filters by extension and attach type. GetAttachmentsReader picks a
 * reader by extension, and the caller runs its ProcessAttachment with the target note, transaction
 * and notebook. Text is read as UTF-8 and normalized, and HTML is decoded by its declared charset
 * and converted through the note controller. ENEX files are imported straight into the notebook,
 * and the new notes are loaded and announced. Results come back in an AttachmentReadData, which
 * also flags when the note would grow past its size limit.
 */
namespace Evernote.UI.Controllers
{
	using System;
	using System.Text;
	using System.Linq;
	using System.Collections.Generic;
	using System.Text.RegularExpressions;
	using System.Windows;
	using System.IO;
	using Microsoft.Win32;

	using Evernote.Common.Logging;
	using Evernote.Core.Entities;
	using Evernote.Core.Managers;
	using Evernote.Core.NativeObjects;
	using Evernote.UI.UIControllers;

	/// <summary>
	/// A repository class for processing different types of file attachments.
	/// Custom extensions are .txt, .html, .htm, .enex
	/// </summary>
	public class AttachmentProcessor
	{
		/// <summary>
		/// Contains the extensions that are not supported by default attachments processing in Windows Client
		/// </summary>
		public static readonly HashSet<string> NonAttachmentExtensions = new HashSet<string>()
		{
			".txt", ".html", ".htm", ".enex" 
		};

		/// <summary>
		/// Determines whether file should be processed in a custom way, by Windows Client
		/// </summary>
		/// <param name="extension">Extension of the file</param>
		public static bool ShouldBeCustomProcessed(string extension, AttachType type)
		{
			// The extension is lowercased for the set lookup, so ".TXT" qualifies; a null
			// extension returns false.
			if (extension != null && NonAttachmentExtensions.Contains(extension.ToLower()))
			{
				// ENEX files read from a file or pasted into a note are left to default
				// processing; e.g. ".enex" with FileRead gives false, while with FileExport it
				// gives true.
				if (extension == ".enex" && (type == AttachType.FileRead || type == AttachType.PasteIntoNote))
					return false;
				return true;
			}
			return false;
		}

		public static CustomAttachmentsReader GetAttachmentsReader(string filePath, AttachType type)
		{
			return CustomAttachmentsReader.GetAttachmentProcessor(filePath, type);
		}
	}

	public class AttachmentReadData
	{
		public AttachmentReadData()
		{
			Resources = new List<Resource>();
		}

		/// <summary>
		/// Gets or sets the data read from the attachment file.
		/// </summary>
		public string Contents { get; set; }

		/// <summary>
		/// Filled only by the HTML reader, with the resources its conversion added to the note.
		/// </summary>
		public List<Resource> Resources { get; protected set; }
		public NormalizeParams NormalizeParams { get; set; }
		public bool WillExceedNoteSize { get; set; }
		public bool IsEnex { get; set; }
		/// <summary>
		/// Set by the ENEX reader to the number of newly imported notes.
		/// </summary>
		public int NotesCount { get; set; }
	}

	public abstract class CustomAttachmentsReader
	{
		public string FilePath { get; protected set; }
		public AttachType AttachType { get; protected set; }
		/// <summary>
		/// Resolved from the application controller on every access rather than stored.
		/// </summary>
		public Facade Facade { get { return ApplicationController.Instance.Facade; } }
		public virtual bool IsEnexReader { get { return false; } }

		protected CustomAttachmentsReader(string attachmentPath, AttachType type)
		{
			FilePath = attachmentPath;
			this.AttachType = type;
		}

		/// <summary>
		/// Gets the attachment processor depending on the file extension in file path
		/// </summary>
		public static CustomAttachmentsReader GetAttachmentProcessor(string attachmentPath, AttachType type)
		{
			// Lowercased, so "Page.HTM" maps to the HTML reader; any extension outside the four
			// cases returns null.
			string ext = Path.GetExtension(attachmentPath).ToLower();
			switch (ext)
			{
				case ".txt":
					return new TextAttachementsReader(attachmentPath, type);
				case ".html":
				case ".htm":
					return new HtmlAttachementsReader(attachmentPath, type);
				case ".enex":
					return new EnexAttachementsReader(attachmentPath, type);
			}
			return null;
		}

		/// <summary>
		/// Helper method that reads the contents of the file and returns it as string
		/// </summary>
		/// <param name="filePath">Path to the file</param>
		public static string ReadFileContents(string filePath)
		{
			if (File.Exists(filePath))
			{
				// FileShare.ReadWrite allows opening a file another process still holds open for
				// writing; a missing file yields null.
				using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					using (StreamReader rdr = new StreamReader(stream, Encoding.UTF8))
					{
						return rdr.ReadToEnd();
					}
				}
				
			}
			return null;	
		}

		/// <summary>
		/// Helper method that reads the contents of the file as bytes array
		/// </summary>
		public static byte[] ReadFileContentsBytes(string filePath)
		{
			if (File.Exists(filePath))
			{
				using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					using (BinaryReader reader = new BinaryReader(stream))
					{
						// The buffer is sized from the stream length, so the whole file is
						// requested in one read.
						byte[] data = new byte[stream.Length];
						reader.Read(data, 0, (int)stream.Length);
						return data;
					}
				}			
			}
			return null;	
		}

		public abstract AttachmentReadData ProcessAttachment(Note note, Transaction transaction, int notebookId);
	}

	public class TextAttachementsReader : CustomAttachmentsReader
	{
		public TextAttachementsReader(string attachmentPath, AttachType type) : base (attachmentPath, type)
		{
		}
		public override AttachmentReadData ProcessAttachment(Note note, Transaction transaction, int notebookId)
		{
			AttachmentReadData result = new AttachmentReadData();

			// first, check if the note will exceed size with the file
			result.WillExceedNoteSize = note.WillExceedMaxSize(new System.IO.FileInfo(this.FilePath).Length);
			if (result.WillExceedNoteSize)
			{
				return result;
			}

			result.Contents = CustomAttachmentsReader.ReadFileContents(FilePath);
			
			if (!string.IsNullOrEmpty(result.Contents))
			{
				result.Contents = HtmlPackageData.NormalizeSimpleText(result.Contents);
			}

			// Rechecked on the normalized text, together with the Uids of the note's current
			// resources, because normalizing can change the length.
			result.WillExceedNoteSize = note.WillContentExceedMaxSize(result.Contents, true, note.Resources.Select(r => r.Uid));

			return result;
		}
	}

	public class HtmlAttachementsReader : CustomAttachmentsReader
	{
		public HtmlAttachementsReader(string attachmentPath, AttachType type)
			: base(attachmentPath, type)
		{
		}
		public override AttachmentReadData ProcessAttachment(Note note, Transaction transaction, int notebookId)
		{
			note.Tag = transaction;
			AttachmentReadData result = new AttachmentReadData();

			// read file
			byte[] fileData = CustomAttachmentsReader.ReadFileContentsBytes(this.FilePath);
			// A missing file returns an empty result with null Contents.
			if (fileData == null)
			{
				return result;
			}

			// decode file using its declared charset
			result.Contents = this.GetPageEncoding(fileData);
			if (string.IsNullOrEmpty(result.Contents))
			{
				return result;
			}

			NormalizeParams @params = new NormalizeParams();
			@params.ChangeNoteTitle = false;
			// Converted as plain text, and the note's title is left unchanged.
			@params.ConvertMode = ENConverter.ConvertHtml2EnmlMode.CONVERT_PLAINTEXT;
			// convert to enml
			@params.Data = new HtmlPackageData(result.Contents);
			@params.Note = note;
			// Error notifications are suppressed only for FileExport.
			@params.DisableErrorNotifications = this.AttachType != Controllers.AttachType.FileExport ? false : true;
			// Uids are snapshotted with ToList before conversion, so later additions do not change
			// the snapshot; resources not in it afterwards are exactly those the conversion added.
			IEnumerable<int> initalResources = note.Resources.Select(r => r.Uid).ToList();
			result.Contents = HtmlPackageData.GetBodyContents(NoteController.Instance.NormalizeHtml(@params));

			result.Resources.AddRange(note.Resources.Where(r => !initalResources.Contains(r.Uid)));
			result.NormalizeParams = @params;
			// The size flag comes from the normalize parameters after conversion has run.
			result.WillExceedNoteSize = @params.SizeExceeded;

			return result;
		}
		/// <summary>
		/// Decodes the bytes as UTF-8 to look for a charset, then re-decodes the same bytes with
		/// that encoding. If GetEncoding or decoding throws, the error is logged and the UTF-8 text
		/// is returned.
		/// </summary>
		private string GetPageEncoding(byte[] data)
		{
			Regex metaRegex = new Regex("<meta(?<meta>[^>]+)>", RegexOptions.IgnoreCase);
			string charsetString = "charset=";
			string src = System.Text.Encoding.UTF8.GetString(data);
			
			// extract charset of document
			string charset = null;
			// Only the first meta tag is examined; a charset on a later meta tag is ignored.
			Match m = metaRegex.Match(src);
			if (m.Success)
			{
				string metaTag = m.Groups["meta"].Value;
				if (!string.IsNullOrEmpty(metaTag))
				{
					string metaTagLower = metaTag.ToLower();
					int i = metaTagLower.IndexOf(charsetString);
					if (i != -1)
					{
						StringBuilder charsetStringBuilder = new StringBuilder();
						int start = i + charsetString.Length;
						// An opening quote right after "charset=" is skipped.
						if (start < metaTagLower.Length && (metaTagLower[start] == '"' || metaTagLower[start] == '\''))
							start++;
						// Copies up to the next quote or the end of the tag text; e.g.
						// content="text/html; charset=windows-1251" yields "windows-1251".
						for (int j = start; j < metaTagLower.Length; j++)
						{
							char ch = metaTagLower[j];
							bool stop = false;
							switch (ch)
							{
								case '\'':
								case '"':
									stop = true;
									break;
							}
							if (stop) break;
							charsetStringBuilder.Append(ch);
						}
						charset = charsetStringBuilder.ToString().ToLower();
						if (!string.IsNullOrEmpty(charset))
						{
							if (charset != "utf-8" || charset != "utf8")
							{
								try
								{
									Encoding enc = Encoding.GetEncoding(charset);
									string convertedHtml = enc.GetString(data);
									return convertedHtml;
								}
								catch (Exception x)
								{
									Logger.Instance.Error(x);
								}
							}
						}
					}
				}
			}

			return src;
		}
	}

	public class EnexAttachementsReader : CustomAttachmentsReader
	{
		public override bool IsEnexReader { get { return true; } }
		public EnexAttachementsReader(string attachmentPath, AttachType type) : base(attachmentPath, type)
		{
		}
		public override AttachmentReadData ProcessAttachment(Note note, Transaction transaction, int notebookId)
		{
			AttachmentReadData result = new AttachmentReadData();

			// Note ids are listed before and after the import, and the difference identifies the
			// imported notes; a null "before" list counts as empty. E.g. before [1,2] and after
			// [1,2,7,8] loads notes 7 and 8.
			int[] beforeImportNotes = Facade.NotebookManager.GetNotebooksNotes(notebookId);
			Facade.ExportImportManager.Import(FilePath, notebookId);
			int[] afterImportNotes = Facade.NotebookManager.GetNotebooksNotes(notebookId);

			if (afterImportNotes != null)
			{
				Note[] notesToLoad = afterImportNotes.Except(beforeImportNotes ?? new int[]{}).Select(n => new Note(n) { NotebookID = notebookId }).ToArray();
				if (notesToLoad != null)
				{
					NoteSource notes = new NoteSource(notesToLoad);
					// Loads basic data, more data, previews and resources for the new notes in one
					// batch.
					Facade.NoteManager.BulkLoadNotes(notes, NoteLoad.Basic | NoteLoad.More | NoteLoad.Preview| NoteLoad.Resources, null);
					
					result.NotesCount = notesToLoad.Length;
					foreach (Note importedNote in notes.NoteListReadOnly)
					{
						// imported notes take the creator of the given note
						if (note != null)
							importedNote.Creator = note.Creator;

						NoteController.Instance.NotifyNoteCreated(importedNote);
					}
				}
			}

			// IsEnex is set even when the import added no notes.
			result.IsEnex = true;
			return result;
		}
	}
}

/*
 * Reads notebooks, sections and pages from a OneNote application object and turns each page into a
 * Page with its HTML and embedded images. ImportSections raises Started and then walks the given
 * sections. For each section it lists the pages and publishes each one to a temporary MHTML file.
 * It then separates the HTML from the encoded parts after it, decodes those parts into
 * Page.Resources and raises NewPage with the running percentage. Hierarchy and page calls run
 * under _syncLock. IsCancel is checked before each section and each page; it ends the walk early,
 * and Finished still fires.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.InteropServices;
using System.Xml;
using Microsoft.Win32;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;

namespace Evernote.Core.ImportExport
{
	[Serializable]
	public class OneNoteImport : IDisposable
	{
		// Path to check if it is installed on machine
		private const string PATH_ONE_NOTE = "SOFTWARE\\Microsoft\\Office\\12.0\\OneNote\\Options";
		private const string PATH_TO_OFFICE = "SOFTWARE\\Microsoft\\Office\\";
		/// <summary>
		/// Captures, in group src, the value of a src attribute written with single quotes, double
		/// quotes or no quotes.
		/// </summary>
		private const string SRC_PATTERN = "src=(?:(['\"])(?<src>(?:(?!\\1).)*)\\1|(?<src>\\S+))";
		private const string QUOTE_PATTERN = "\"[^\"]*\"";
		/// <summary>
		/// Byte sequence cut out of the published MHTML before its HTML is read; see the byte loop
		/// in GetPagesBySectionID.
		/// </summary>
		private static readonly byte[] _replaceByte = new byte[] { 0x3D, 0x0D, 0x0A };

		/// <summary>
		/// Footer block that is replaced by a bare &lt;/body&gt;, which removes the footer
		/// paragraph from HtmlText.
		/// </summary>
		private const string REMOVE_STR = "<div>\r\n\r\n<p style=3D'margin:0in'>&nbsp;</p>\r\n\r\n<p style=3D'text-align:left;margin:0in;font-family:Arial;font-size:9pt;\r\ncolor:#969696;direction:ltr'>Created with Microsoft Office OneNote\r\n2007<br>\r\nOne place for all your notes and information</p>\r\n\r\n</div>\r\n\r\n</body>";
		/// <summary>
		/// Running progress in percent. It is reset at each import, moved toward each section's
		/// target, and passed with each page.
		/// </summary>
		private double _percent;
		private Evernote.Core.ImportExport.OneNoteSupport.IApplication _oneNoteApplication;

		private readonly object _syncLock = new object();

		public event Action Started;
		public event Action Finished;
		public event Action<Page,double> NewPage;

		#region Constructors

		public OneNoteImport()
		{
			_oneNoteApplication = new Evernote.Core.ImportExport.OneNoteSupport.ApplicationClass();
		}

		#endregion

		#region Public Members

		/// <summary>
		/// Maps notebook ID to name. A missing ID becomes "0" and a missing name becomes empty, so
		/// two notebooks that share an ID make Add throw.
		/// </summary>
		public IDictionary NoteBooks
		{
			get
			{
				lock (_syncLock)
				{
					IDictionary retval = new Dictionary<string, string>();

					string notebooksXML;
					_oneNoteApplication.GetHierarchy(null, Evernote.Core.ImportExport.OneNoteSupport.HierarchyScope.hsNotebooks, out notebooksXML);
					var notebooks = new XmlDocument();
					notebooks.LoadXml(notebooksXML);

					if (notebooks.DocumentElement != null)
					{
						var nsmgr = new XmlNamespaceManager(notebooks.NameTable);
						nsmgr.AddNamespace("one", notebooks.DocumentElement.NamespaceURI);

						XmlNodeList notebookNodes = notebooks.SelectNodes("//one:Notebooks/one:Notebook", nsmgr);

						if (notebookNodes != null)
							foreach (XmlNode notebookNode in notebookNodes)
							{
								string notebookId = notebookNode.Attributes["ID"] == null ? "0" : notebookNode.Attributes["ID"].Value;
								string notebookName = notebookNode.Attributes["name"] == null ? string.Empty : notebookNode.Attributes["name"].Value;

								// ReSharper disable AssignNullToNotNullAttribute
								retval.Add(notebookId, notebookName);
								// ReSharper restore AssignNullToNotNullAttribute
							}
					}
					return retval;
				}
			}
		}

		public bool IsCancel { get; set; }

		/// <summary>
		/// A non-string ID becomes null through the as cast. The result is the first one:Notebook
		/// element, or null when there is none.
		/// </summary>
		public XmlNode GetSectionsXmlByNoteBookID(object noteBookID)
		{
			lock (_syncLock)
			{
				string sections;
				_oneNoteApplication.GetHierarchy(noteBookID as string, Evernote.Core.ImportExport.OneNoteSupport.HierarchyScope.hsSections, out sections);

				var sectionsXML = new XmlDocument();
				sectionsXML.LoadXml(sections);

				XmlNode node = null;
				if (sectionsXML.DocumentElement != null)
				{
					node = sectionsXML.GetElementsByTagName("one:Notebook")[0];
				}

				return node;
			}
		}

		/// <summary>
		/// Each section's target is its 1-based position times 100 / count, so 4 sections give
		/// targets 25, 50, 75 and 100. An empty list still raises Started and Finished.
		/// </summary>
		public void ImportSections(IList<Section> list)
		{
			StartImport();
			double i = 0;
			double size = list.Count;
			_percent = 0;
			
			foreach (Section section in list)
			{
				if (IsCancel)
				{
					break;
				}
				GetPagesBySectionID(section, (100.0 / size) * ++i);
			}
			EndImport();
		}

		private void GetPagesBySectionID(Section section, double percent)
		{
			lock (_syncLock)
			{
				string pages;

				var curPagesXml = new XmlDocument();
				var x = new XmlDocument();
				var nsmgr = new XmlNamespaceManager(curPagesXml.NameTable);

				_oneNoteApplication.GetHierarchy(section.SectionID, Evernote.Core.ImportExport.OneNoteSupport.HierarchyScope.hsPages, out pages);
				curPagesXml.LoadXml(pages);

				if (curPagesXml.DocumentElement != null)
				{
					nsmgr.AddNamespace("one", curPagesXml.DocumentElement.NamespaceURI);
				}

				XmlNodeList nodes = curPagesXml.GetElementsByTagName("one:Page");

				// Spreads the gap between the section target and the current progress over the
				// pages: target 50, progress 25 and 5 pages give 5 per page. A section with no
				// pages adds nothing, and the next section's step absorbs the gap.
				double curPercent = (percent - _percent) / (nodes.Count > 0 ? nodes.Count : 1);

				foreach (XmlNode node in nodes)
				{
					// Only OutOfMemoryException is caught, and it skips the page. Any other
					// exception, such as a FormatException from bad base64, leaves ImportSections
					// without raising Finished.
					try
					{
						if (IsCancel)
						{
							break;
						}

						// Progress advances before the page is processed, so a page skipped by
						// continue below still counts.
						_percent += curPercent;

						string id = node.Attributes["ID"] == null ? "0" : node.Attributes["ID"].Value;
						_oneNoteApplication.GetPageContent(id, out pages, Evernote.Core.ImportExport.OneNoteSupport.PageInfo.piSelection);
						x.LoadXml(pages);

						string title = node.Attributes["name"] == null ? string.Empty : node.Attributes["name"].Value;
						DateTime createTime = node.Attributes["dateTime"] == null ? DateTime.MinValue : Convert.ToDateTime(node.Attributes["dateTime"].Value);
						DateTime modTime = node.Attributes["lastModifiedTime"] == null ? DateTime.MinValue : Convert.ToDateTime(node.Attributes["lastModifiedTime"].Value);

						string author = string.Empty;

						// The author comes from the first title OE element, else from the first
						// Outline, and otherwise stays empty.
						if (x.SelectSingleNode("//one:Page/one:Title", nsmgr) != null && x.SelectSingleNode("//one:Page/one:Title/one:OE", nsmgr) != null
							&& x.SelectSingleNode("//one:Page/one:Title/one:OE", nsmgr).Attributes != null && x.SelectSingleNode("//one:Page/one:Title/one:OE", nsmgr).Attributes["author"] != null)
						{
							author = x.SelectSingleNode("//one:Page/one:Title/one:OE", nsmgr).Attributes["author"].Value;
						}
						else if (x.SelectSingleNode("//one:Page/one:Outline", nsmgr) != null && x.SelectSingleNode("//one:Page/one:Outline", nsmgr).Attributes != null
							&& x.SelectSingleNode("//one:Page/one:Outline", nsmgr).Attributes["author"] != null)
						{
							author = x.SelectSingleNode("//one:Page/one:Outline", nsmgr).Attributes["author"].Value;
						}

						var page = new Page(title, createTime, modTime, section.Notebook, section.SectionName, author);

						string fileGuid = Guid.NewGuid().ToString();
						string tmpFilePath = Path.Combine(Path.GetTempPath(), fileGuid + ".mht");

						if (File.Exists(tmpFilePath))
							File.Delete(tmpFilePath);

						_oneNoteApplication.Publish(node.Attributes["ID"].Value, tmpFilePath, Evernote.Core.ImportExport.OneNoteSupport.PublishFormat.pfMHTML, null);
					
						byte[] bytes = File.ReadAllBytes(tmpFilePath);

						if (File.Exists(tmpFilePath))
							File.Delete(tmpFilePath);

						var byteArrayToWriteTolist = new List<byte>();
						var dataList = new List<byte>();

						// Remove temporary symbols 
						if (bytes.Length > 0)
						{
							// ReSharper disable LoopCanBeConvertedToQuery
							for (int i = 0; i < bytes.Length; i++)
							// ReSharper restore LoopCanBeConvertedToQuery
							{
								dataList.Add(bytes[i]);
								// dataList receives every byte except the last two of each matched
								// sequence, while byteArrayToWriteTolist drops the whole sequence.
								// Because of the i + 3 < Length test, a sequence that ends on the
								// last byte is not matched.
								if (i + _replaceByte.Length < bytes.Length
									&& bytes[i] == _replaceByte[0]
									&& bytes[i + 1] == _replaceByte[1]
									&& bytes[i + 2] == _replaceByte[2])
								{
									i += _replaceByte.Length - 1;
								}
								else
								{
									byteArrayToWriteTolist.Add(bytes[i]);
								}
							}
						}

						string htmlStr = Encoding.UTF8.GetString(byteArrayToWriteTolist.ToArray());
						string dataStr = Encoding.UTF8.GetString(dataList.ToArray());

						// A page whose output has no </html> is skipped without raising NewPage.
						int endIndexHtml = dataStr.IndexOf("</html>");

						if (endIndexHtml < 0)
						{
							// There are no html text
							continue;
						}

						// Keep only what follows </html>
						dataStr = dataStr.Remove(0, endIndexHtml + 7);

						int startIndexHtml = htmlStr.IndexOf("<html");
						endIndexHtml = htmlStr.IndexOf("</html>");

						if (startIndexHtml < 0 || endIndexHtml < 0 || endIndexHtml - startIndexHtml + 7 < 0)
						{
							continue;
						}

						// The +7 covers "</html>": start 10 and end 100 take 97 characters, ending
						// on its closing bracket.
						htmlStr = htmlStr.Substring(startIndexHtml, endIndexHtml - startIndexHtml + 7);
						
						MatchCollection srcs = Regex.Matches(htmlStr, SRC_PATTERN, RegexOptions.Singleline | RegexOptions.IgnoreCase);


						var globalList = new List<string>();

						int stepStart = 0;
						// Splits the data into lines at each CRLF pair and skips both characters.
						// Empty lines are kept here and removed below.
						for (int i = 0; i < dataStr.Length; i++)
						{
							if (i + 1 > dataStr.Length)
							{
								globalList.Add(dataStr.Substring(stepStart));
							}
							else
							{
								if (dataStr[i] == '\r' && dataStr[i + 1] == '\n')
								{
									if (i - stepStart >= 0)
									{
										globalList.Add(dataStr.Substring(stepStart, i - stepStart));
									}

									i++;
									stepStart = i + 1;
								}
							}
						}

						if (globalList.Count > 0)
						{
							int i = 0;
							while (i < globalList.Count)
							{
								if (globalList[i].StartsWith("Content-") || string.IsNullOrEmpty(globalList[i]))
								{
									globalList.RemoveAt(i);
								}
								else
								{
									i++;
								}
							}

							if (globalList.Count > 0)
							{
								// The first remaining line acts as the separator. Lines are joined
								// without breaks. For each src in HTML order, the text between the
								// last separator and the next one is decoded from base64 and
								// stored under that src, with the text after its last '.' as
								// extension ("image001.png" gives "png").
								string firstItem = globalList[0];
								dataStr = string.Join(null, globalList.ToArray());
								int lastIndex = firstItem.Length;


								foreach (Match src in srcs)
								{
									// Only a double-quoted src yields a key. Otherwise the key is
									// empty, has no '.', and is skipped.
									string quoteVal = Regex.Match(src.Value, QUOTE_PATTERN).Value.Trim('"');

									// A src already stored is skipped without moving lastIndex, so
									// a repeated image does not shift how later src values pair
									// with parts.
									if (!page.Resources.ContainsKey(quoteVal))
									{
										if (lastIndex >= 0)
										{
											int index = dataStr.IndexOf(firstItem, lastIndex);
											stepStart = quoteVal.LastIndexOf('.');
											if (index >= 0 && index - lastIndex >= 0 && stepStart >= 0)
											{
												string baseStr = dataStr.Substring(lastIndex, index - lastIndex).Trim();
												string imgExt = quoteVal.Remove(0, stepStart).Trim('.');
												byte[] encoding = System.Convert.FromBase64String(baseStr);
												page.Resources.Add(quoteVal, new ResourceImage(imgExt, encoding));
												lastIndex = index + firstItem.Length;
											}
										}
									}
								}
							}
						}

						if (htmlStr != null)
						{
							page.HtmlText = htmlStr.Replace(REMOVE_STR, "</body>");
						}

						if (NewPage != null)
						{
							NewPage(page, _percent);
						}
					}
					catch (OutOfMemoryException)
					{
					}
				}
			}
		}



		/// <summary>
		/// Scans the current user's Office subkeys and parses the text before the first '.', so
		/// "12.0" gives 12. It returns true at the first version of 12 or more that has a OneNote
		/// Options subkey. Names without a '.' parse as empty and are skipped.
		/// </summary>
		public static bool CheckOneNoteInstalled()
		{
			RegistryKey regKeyOffice = Registry.CurrentUser.OpenSubKey(PATH_TO_OFFICE);

			if (regKeyOffice != null)
			{
				string[] officeVars = regKeyOffice.GetSubKeyNames();

				foreach (string s in officeVars)
				{
					if (!string.IsNullOrEmpty(s))
					{
						int appVars = s.IndexOf(".");
						string version = s.Substring(0, appVars < 0 ? 0 : appVars);
						int num;

						if (int.TryParse(version, out num) && num >= 12)
						{
							RegistryKey key =
									regKeyOffice.OpenSubKey(s + @"\\OneNote\\Options");

							if (key != null)
							{
								return true;
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// After Dispose the field is null, so NoteBooks and the import methods would throw
		/// NullReferenceException, while a second Dispose does nothing.
		/// </summary>
		public void Dispose()
		{
			if (_oneNoteApplication != null)
			{
				// The stand-in for OneNote (stubs/OneNote) is a managed object, not a COM one.
				if (Marshal.IsComObject(_oneNoteApplication))
					Marshal.ReleaseComObject(_oneNoteApplication);
				_oneNoteApplication = null;
			}
		}

		#endregion

		#region Events

		private void StartImport()
		{
			var handler = Started;
			if (handler != null) handler();

		}

		private void EndImport()
		{
			var handler = Finished;
			if (handler != null) handler();

		}

		#endregion
	}


}

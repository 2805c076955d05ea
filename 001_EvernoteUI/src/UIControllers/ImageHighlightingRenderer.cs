/*
 * Draws translucent yellow boxes over the parts of an image resource whose recognition text
 * matches any search term, and returns the re-encoded image bytes. RenderImage decodes
 * Resource.Content, lets HighlightSearchTerms paint the rectangles, and saves the bitmap in the
 * source image's format. The rectangles come from the resource's recognition XML.
 * GetHighlightRectangles2, the one in use, parses that XML with XDocument and builds each box with
 * GetRectangle, while GetHighlightRectangles reads the same XML with a streaming XmlReader.
 * Matching is a case-insensitive prefix test, or an any-character test for CJK terms.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

using Evernote.Common.Logging;
using Evernote.Core.Entities;

using RegexOptions = System.Text.RegularExpressions.RegexOptions;

namespace Evernote.UI.UIControllers
{
	public class ImageHighlightingRenderer
	{
		/// <summary>
		/// Alpha 127 of 255 makes the fill about half transparent, so the text underneath stays
		/// readable.
		/// </summary>
		private static int _highlightingAlpha = 127;
		private static Color _highlightingColor = Color.Yellow;
		private static Pen _highlightingFramePen = Pens.Yellow;
		/// <summary>
		/// Every match rectangle grows by 2 px on each side before drawing.
		/// </summary>
		private static readonly Size _highlightingMargin = new Size( 2, 2 );

		public byte[] RenderImage( Resource resource, string[] searchTerms )
		{
			// An empty array is returned both when nothing matches and when decoding or drawing
			// fails, so callers get no image rather than an unhighlighted copy.
			var content = new byte[]{};
			try
			{
				using( var stream = new MemoryStream( resource.Content ) )
				{
					using( var image = Image.FromStream( stream ) )
					{
						// Drawing goes onto a Bitmap copy because Graphics.FromImage throws for
						// images with an indexed pixel format.
						using( var bitmap = new Bitmap( image ) )
						{
							using( var gx = Graphics.FromImage( bitmap ) )
							{

								if( !HighlightSearchTerms( resource, searchTerms, gx ) )
								{
									// Returning here leaves content empty when no term matched.
									return content;
								}
							}
							using( var newStream = new MemoryStream( ) )
							{
								// RawFormat keeps the source encoding: a PNG resource is written
								// back as PNG.
								bitmap.Save( newStream, image.RawFormat );
								content = newStream.ToArray( );
							}
						}
					}
				}
			}
			catch( Exception ex )
			{
				// The resource's identity and size are logged before the exception so the failing
				// image can be found.
				Logger.Instance.Info( string.Format( "ImageHighlightingRenderer::RenderImage: uid={0} size=({1}x{2}) SourceUrl=\"{3}\" FileName=\"{4}\"",
					resource.Uid, resource.Width, resource.Height, resource.SourceUrl, resource.FileName ) );
				Logger.Instance.Error( ex );
			}
			return content;
		}

		private bool HighlightSearchTerms( Resource resource, string[] searchTerms, Graphics gx )
		{
            var rectangles = GetHighlightRectangles2(resource, searchTerms);
            // Null means there was no recognition data or it failed to parse; an empty sequence
            // means no term matched.
            if (rectangles == null || rectangles.Count() == 0)
                return false;
            using (var brush = new SolidBrush(Color.FromArgb(_highlightingAlpha, _highlightingColor)))
            {
                foreach (var rectangle in rectangles)
                    gx.FillRectangle(brush, rectangle);
            }
            return true;
		}

		private static bool HasCJKChars( string str )
		{
			// Any OtherLetter character counts, which includes CJK ideographs and kana but also
			// letters of other caseless scripts such as Arabic or Hebrew.
			const UnicodeCategory unicodeCategory = UnicodeCategory.OtherLetter;
			for( var i = 0; i < str.Length; i++ )
			{
				if( char.GetUnicodeCategory( str[i] ) == unicodeCategory )
				{
					return true;
				}
			}
			return false;
		}

		private static bool MatchSearchString( string searchString, string text )
		{
			if( HasCJKChars( searchString ) )
			{
				//  In case the search string has CJK characters, just check if the text has
				//  any of the characters in the search string
				return text.IndexOfAny( searchString.ToCharArray( ) ) != -1;
			}

            // Double quotes around the term are stripped, and the text only has to start with it:
            // "note" matches "Notebook" but not "keynote".
            return text.StartsWith(searchString.Trim(new char[] { '"' }), StringComparison.InvariantCultureIgnoreCase);
		}

		public static List<Rectangle> GetHighlightRectangles( Resource resource, string[] searchTerms )
		{
			var rectangles = new List<Rectangle>();
			try
			{
				var xmlSource = resource.Recognition;
				if( !string.IsNullOrEmpty( xmlSource ) )
				{
					//remove <!DOCTYPE...
					//can't find where this markup is being added, this can be used only to remove false results from recognition
					xmlSource = Regex.Replace( xmlSource, @"<!DOCTYPE[^>]+>", @"", RegexOptions.IgnoreCase | RegexOptions.Compiled );
					using( var stringReader = new StringReader( xmlSource ) )
					{
						var settings = new XmlReaderSettings
						{
							ConformanceLevel = ConformanceLevel.Document,
							IgnoreWhitespace = true,
							IgnoreComments = true,
							IgnoreProcessingInstructions = true,
							ProhibitDtd = true
						};

						using( var xmlReader = XmlReader.Create( stringReader, settings ) )
						{
							// rect carries the last item's coordinates into the following t text;
							// after a match it is reset, so neither later terms nor later texts
							// add the same item again.
							Rectangle rect = new Rectangle();
							string currentNodeName = "";

							while( xmlReader.Read( ) )
							{
								switch( xmlReader.NodeType )
								{
								case XmlNodeType.Element:
									switch( xmlReader.Name )
									{
									case "item":
										currentNodeName = xmlReader.Name;

										while( xmlReader.MoveToNextAttribute( ) )
										{
											switch( xmlReader.Name )
											{
											case "x":
												rect.X = xmlReader.ReadContentAsInt( );
												break;
											case "y":
												rect.Y = xmlReader.ReadContentAsInt( );
												break;
											case "w":
												rect.Width = xmlReader.ReadContentAsInt( );
												break;
											case "h":
												rect.Height = xmlReader.ReadContentAsInt( );
												break;
											}
										}
										break;
									case "t":
										currentNodeName = xmlReader.Name;
										break;
									}

									break;

								case XmlNodeType.EndElement:
									currentNodeName = "";
									break;

								case XmlNodeType.Text:
									switch( currentNodeName )
									{
									case "t":
										// Text is checked only after an item whose coordinates are
										// not all zero has been read.
										if( !rect.IsEmpty )
										{
											string text = xmlReader.ReadContentAsString( );
											foreach( string searchTerm in searchTerms )
											{
												if( !rect.IsEmpty && MatchSearchString( searchTerm, text ) )
												{
													rect.Inflate( _highlightingMargin );
													rectangles.Add( rect );
													rect = new Rectangle( );
												}
											}
										}
										break;
									}
									break;
								case XmlNodeType.Attribute:
									break;
								}
							}
						}
					}
				}
			}
			catch( XmlException ex )
			{
				Logger.Instance.Error( ex );
			}
			return rectangles;
		}

		public static IEnumerable<Rectangle> GetHighlightRectangles2(Resource resource, string[] searchTerms)
        {
            try
            {
                var xmlSource = resource.Recognition;
                if (!string.IsNullOrEmpty(xmlSource))
                {
                    //remove <!DOCTYPE...
                    //can't find where this markup is being added, this can be used only to remove false results from recognition
                    xmlSource = Regex.Replace(xmlSource, @"<!DOCTYPE[^>]+>", @"", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                    // XDocument.Parse rejects a DOCTYPE by default, so stripping it above lets
                    // that recognition data still parse.
                    var recoDocument = XDocument.Parse(xmlSource);
                    if (recoDocument.Root != null)
                    {
                        var nodes = recoDocument.Root.Elements();
                        // A root child is kept if any of its child elements has text that matches
                        // any term; for example, children "Hello" and "World" with the term "wor"
                        // keep it. Rectangles with all-zero coordinates are dropped. The query is
                        // lazy and runs again each time it is enumerated.
                        return
                            nodes.Where(el => el != null && el.Elements().FirstOrDefault(t => searchTerms.FirstOrDefault(searchTerm => MatchSearchString(searchTerm, t.Value)) != null) != null).
                            Select(el => GetRectangle(el.Attributes())).Where(r => !r.IsEmpty);
                    }
                }
            }
            catch (XmlException ex)
            {
                Logger.Instance.Error(ex);
            }
            return null;
            
		}
        /// <summary>
        /// A missing or non-numeric attribute leaves that field at 0, because TryParse writes 0 on
        /// failure; the scan stops once four coordinate attributes have been read.
        /// </summary>
        public static Rectangle GetRectangle(IEnumerable<XAttribute> attributes)
        {
            var rect = new Rectangle();
            int count = 0;
            int value;
            foreach (var att in attributes)
            {
                switch (att.Name.LocalName)
                {
                    case "x":
                        int.TryParse(att.Value, out value);
                        rect.X = value;
                        count++;
                        break;
                    case "y":
                        int.TryParse(att.Value, out value);
                        rect.Y = value;
                        count++;
                        break;
                    case "w":
                        int.TryParse(att.Value, out value);
                        rect.Width = value;
                        count++;
                        break;
                    case "h":
                        int.TryParse(att.Value, out value);
                        rect.Height = value;
                        count++;
                        break;
                }
                if (count == 4)
                    //rect extracted
                    break;
            }
            // Rectangle.IsEmpty is true only when X, Y, Width and Height are all 0. For example,
            // x=10 y=20 w=30 h=5 inflates to (8, 18, 34, 9).
            if (!rect.IsEmpty)
                rect.Inflate(_highlightingMargin);
            return rect;
		}
	}
}

/*
 * Parses an updater XML manifest into the version, revision, release notes, file list and
 * activation parameters the updater uses. The constructor creates empty collections and parses at
 * once, so a malformed document surfaces as an exception from the constructor. ParseManifest walks
 * every node forward and hands each element whose lowercased name is in _elements to ParseElement,
 * which dispatches to one reader per section. The files and release-notes readers consume their
 * section through ReadSubtree, which leaves the main reader on the section's end before the walk
 * continues. Values absent from the document keep their defaults: null for Version, FileBase and
 * ActivationParameters, and zero for Revision.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using Evernote.Common.Logging;
using System.Linq;
using Evernote.Common.Constants;

namespace Evernote.UI.UpdaterBlock
{
    public class EvernoteUpdaterManifest
    {
        /// <summary>
        /// Lowercase names of the handled sections; element names are lowercased before lookup, so
        /// &lt;Files&gt; and &lt;files&gt; match alike.
        /// </summary>
        private string[] _elements = new string[] { 
            "application", 
            "releasenotes", 
            "files",
            "activationparameters" };

        /// <summary>
        /// Stays null when the version attribute is missing or when parsing it raises
        /// FormatException; UpdaterCore then compares Revision instead.
        /// </summary>
        public Version Version { get; protected set; }
        public int Revision { get; protected set; }
        public Dictionary<string, string> ReleaseNotes { get; protected set; }

        public string FileBase { get; protected set; }
        public List<UpdaterFile> Files { get; protected set; }

        public string ActivationParameters { get; protected set; }

        public EvernoteUpdaterManifest(string xmlManifest)
        {
            ReleaseNotes = new Dictionary<string, string>();
            Files = new List<UpdaterFile>();
            ParseManifest(xmlManifest);
        }

        private void ParseManifest(string manifest)
        {
            // With an empty array, TrimStart strips leading whitespace, which would otherwise sit
            // before an XML declaration and make the reader fail.
            manifest = manifest.TrimStart(new char[0]);
            using (StringReader stream = new StringReader(manifest))
            {
                // Character checking and validation are off, and ConformanceLevel.Auto lets the
                // reader accept a fragment as well as a full document.
                XmlReaderSettings settings = new XmlReaderSettings()
                {
                    CheckCharacters = false,
                    IgnoreWhitespace = true,

                    ValidationFlags = System.Xml.Schema.XmlSchemaValidationFlags.None,
                    ValidationType = ValidationType.None,
                    ConformanceLevel = ConformanceLevel.Auto
                };

                using (XmlReader reader = XmlReader.Create(stream, settings))
                {
                    while (reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:
                                // Elements outside the list are stepped over, but their children
                                // are still visited.
                                string nodeName = reader.LocalName.ToLower();

                                if (_elements.Contains(nodeName))
                                {
                                    ParseElement(reader, nodeName);
                                }

                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a lowercased section name to its reader; names outside _elements never reach here.
        /// </summary>
        private void ParseElement(XmlReader reader, string name)
        {
            switch (name)
            {
                case "application":
                    ReadApplicationAttributes(reader);
                    break;
                case "releasenotes":
                    ReadReleaseNotes(reader);
                    break;
                case "files":
                    ReadFiles(reader);
                    break;
                case "activationparameters":
                    ReadActivationParameters(reader);
                    break;
            }
        }

        /// <summary>
        /// Takes the value of the node right after the start tag, which is the text when the
        /// element holds plain text; the reader is left on that node.
        /// </summary>
        private void ReadActivationParameters(XmlReader reader)
        {
            reader.Read();
            this.ActivationParameters = reader.Value;
        }

        /// <summary>
        /// Reads the base attribute into FileBase, then adds one UpdaterFile per child file element
        /// in document order; UpdaterCore downloads only the first entry.
        /// </summary>
        private void ReadFiles(XmlReader reader)
        {
            // Attribute names are compared in lowercase, and the scan stops at the first base
            // attribute.
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                string attrName = reader.LocalName.ToLower();

                if (attrName == "base")
                {
                    FileBase = reader.Value;
                    break;
                }
            }

            // ReadSubtree must be called on an element node, so the reader is moved back from the
            // attribute it may be sitting on.
            reader.MoveToElement();

            // The subtree's first node is the files element itself, whose name is not "file", so
            // only its children are collected.
            using (XmlReader subtree = reader.ReadSubtree())
            {
                while (subtree.Read())
                {
                    if (subtree.NodeType == XmlNodeType.Element)
                    {
                        // Child names are matched case-sensitively here, unlike section names.
                        if (subtree.LocalName == "file")
                        {
                            // A missing source or checksum stays null, yet the entry is still
                            // added.
                            string source = null;
                            string checkSum = null;

                            for (int i = 0; i < subtree.AttributeCount; i++)
                            {
                                subtree.MoveToAttribute(i);
                                string attrName = reader.LocalName.ToLower();

                                switch (attrName)
                                {
                                    case "source":
                                        source = subtree.Value;
                                        break;
                                    case "checksum":
                                        checkSum = subtree.Value;
                                        break;
                                }
                            }

                            UpdaterFile updaterFile = new UpdaterFile()
                            {
                                FileName = source,
                                CheckSum = checkSum,
                            };

                            Files.Add(updaterFile);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects one entry per releaseNote element, keyed by its language; notes with no
        /// language, or with no text or CDATA node right after the start tag, are skipped.
        /// </summary>
        private void ReadReleaseNotes(XmlReader reader)
        {
            using (XmlReader subtree = reader.ReadSubtree())
            {
                while (subtree.Read())
                {
                    if (subtree.NodeType == XmlNodeType.Element)
                    {
                        if (subtree.LocalName == "releaseNote")
                        {
                            string lang = null;
                            for (int i = 0; i < subtree.AttributeCount; i++)
                            {
                                subtree.MoveToAttribute(i);
                                string attrName = subtree.LocalName.ToLower();

                                switch (attrName)
                                {
                                    case "lang":
                                        lang = reader.Value;
                                        break;
                                }

                                // The first non-empty language value ends the attribute scan.
                                if (!string.IsNullOrEmpty(lang))
                                {
                                    break;
                                }
                            }

                            if (!string.IsNullOrEmpty(lang))
                            {
                                // Steps to the node after the start tag; for an empty element that
                                // node is not text, so the note is dropped.
                                subtree.Read();

                                if (subtree.NodeType == XmlNodeType.Text ||
                                    subtree.NodeType == XmlNodeType.CDATA)
                                {
                                    // When languages repeat, the first note wins.
                                    if (!ReleaseNotes.ContainsKey(lang))
                                    {
                                        ReleaseNotes.Add(lang, subtree.Value);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads version and revision from the application element's attributes, matched in
        /// lowercase; other attributes are ignored.
        /// </summary>
        private void ReadApplicationAttributes(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                string attrName = reader.LocalName.ToLower();

                switch (attrName)
                {
                    case "version":
                        {
                            try
                            {
                                this.Version = new Version(reader.Value);
                            }
                            catch (FormatException ex)
                            {
                                Logger.Instance.Error(ex);
                            }
                            break;
                        }
                    case "revision":
                        {
                            // Converts the attribute text to an int; "1234" gives 1234.
                            this.Revision = reader.ReadContentAsInt();
                            break;
                        }
                }
            }
        }
    }
}

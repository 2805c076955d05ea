/*
 * Stores per-database application settings as one XML document that ENBase loads and saves as a
 * string, with each setting addressed by one of the XPath constants. Getters read the cached
 * XmlDocument as it is. Every setter first reloads the XML from ENBase, writes one value through
 * SetValue, then saves the whole document back through UpdateProperties. SetValue creates any
 * missing elements or attribute along the path, so a setting can be written before it has ever
 * existed. Login credentials and the last sync time bypass the XML and go straight to ENBase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Evernote.Core.NativeObjects;
using Evernote.Common.Constants;
using Evernote.Core.Entities;

namespace Evernote.Core.Managers
{
    /// <summary>
    /// This class represents settings manager class.
    /// </summary>
    public class AppSettingsManager : BaseManager
    {
        #region Constants

        /// <summary>
        /// XPath for "EnableAutoSync property"
        /// </summary>
        public const string XPathEnableAutoSync = "/DATABASE/SYNC/@ontime";

        /// <summary>
        /// XPath for "TagListManager.ExpandedTags property"
        /// </summary>
        public const string XPathExpandedTags = "/DATABASE/PREVIOUS_SESSION/@expandedTags";

        /// <summary>
        /// XPath for "AutoSyncInterval property"
        /// </summary>
        public const string XPathAutoSyncInterval = "/DATABASE/SYNC/@ontime_interval";

        /// <summary>
        /// XPath for "LastQuery property"
        /// </summary>
        public const string XPathLastQuery = "/DATABASE/PREVIOUS_SESSION/LastQuery";

        /// <summary>
        /// XPath for "LastSavedSearchName property"
        /// </summary>
        public const string XPathLastSavedSearch = "/DATABASE/PREVIOUS_SESSION/LastSavedSearch";

        /// <summary>
        /// XPath for "WasTrashSelected property"
        /// </summary>
        public const string XPathWasTrashSelected = "/DATABASE/PREVIOUS_SESSION/@TrashSelected";

        /// <summary>
        /// XPath for "LastNote property"
        /// </summary>
        public const string XPathLastNote = "/DATABASE/PREVIOUS_SESSION/@last_note";

        /// <summary>
        /// XPath for "ShowAds" property
        /// </summary>
        public const string XPathShowAds = "/DATABASE/ADS/@show_ads";

        /// <summary>
        /// XPath for "DefaultClippingNotebook" property
        /// </summary>
        public const string XPathDefaultClippingNotebook = "/DATABASE/CLIPPING_NOTEBOOK";

        /// <summary>
        /// XPath for "DefaultClippingNotebook" Uid property
        /// </summary>
        public const string XPathDefaultClippingNotebookId = "/DATABASE/CLIPPING_NOTEBOOK/UID";

        /// <summary>
        /// XPath for "DefaultClippingNotebook" Name property
        /// </summary>
        public const string XPathDefaultClippingNotebookName = "/DATABASE/CLIPPING_NOTEBOOK/Name";

        #endregion

        #region Members

        /// <summary>
        /// Captured once in the constructor; later calls use this instance even if the facade's
        /// CurrentENBase changes.
        /// </summary>
        private readonly ENBase _enBase;
        /// <summary>
        /// Properties of current notelist in XML format
        /// </summary>
        private XmlDocument _properties;
        #endregion

        #region Constuctors

        /// <summary>
        /// Initializes a new instance of the SettingsManager class using the specified facade
        /// </summary>
        /// <param name="facade">this parameter</param>
        public AppSettingsManager(Facade facade)
            : base(facade)
        {
            _enBase = this.CurrentENBase;

            // While disconnected, _properties stays null, so getters return null or their defaults
            // and setters save nothing until LoadXmlProperties is called.
            if (this.Facade.Connected)
            {
                LoadXmlProperties();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Read the properties XML from database
        /// </summary>
        internal void LoadXmlProperties()
        {
            string xmlProperties;
            // Replaces the cached document with the stored XML, discarding any cached state. If
            // parsing throws, _properties is left as the new empty document.
            _enBase.LoadProperties(out xmlProperties);

            _properties = new XmlDocument();
            _properties.LoadXml(xmlProperties);
        }

        public bool GetUserNameAndPassword(out string userName, out string passowrd)
        {
            return _enBase.GetUserNameAndPassword(out userName, out passowrd);
        }

        public bool SetUserNameAndPassword(string userName, string password)
        {
            bool res = _enBase.SetUserNameAndPassword(userName, password);
            return res;
        }

        public DateTime LastSyncTime
        {
            get { return _enBase.GetSyncLastTime(); }
            // The setter passes null as the first argument to SetSyncLastTime.
            set { _enBase.SetSyncLastTime(null, value); }
        }

        public int LastNote
        {
            get
            {
                // 0 is returned when the value is missing or empty, and also when it is not a
                // valid integer.
                return GetIntValue(AppSettingsManager.XPathLastNote, 0);
            }
            set
            {
                // Reloading before the write applies the change to the XML currently stored rather
                // than to a possibly older cached copy.
                LoadXmlProperties();
                SetValue(AppSettingsManager.XPathLastNote, value);
                UpdateProperties();
            }
        }

        public Notebook DefaultClippingNotebook
        {
            get
            {
                // A uid of 0, whether missing or unparsable, means no default notebook is set, and
                // null is returned.
                int nbUid = GetIntValue(AppSettingsManager.XPathDefaultClippingNotebookId, 0);

                if (nbUid == 0)
                {
                    return null;
                }
                else
                {
                    string nbName = GetValue(AppSettingsManager.XPathDefaultClippingNotebookName);

                    // The notebook is built only from the stored uid and name, with the
                    // AllNotebooks flag.
                    Notebook notebook = new Notebook(nbUid, nbName, NotebookFlags.AllNotebooks);

                    return notebook;
                }
            }

            set
            {
                // Assigning null is ignored and leaves the stored notebook in place;
                // ResetDefaultClippingNotebook is the way to clear it.
                if (value != null)
                {
                    LoadXmlProperties();

                    SetValue(AppSettingsManager.XPathDefaultClippingNotebookId, value.Uid);
                    SetValue(AppSettingsManager.XPathDefaultClippingNotebookName, value.Name);

                    UpdateProperties();
                }
            }
        }

        public void ResetDefaultClippingNotebook()
        {
            LoadXmlProperties();
            if (_properties != null)
            {
                // Removes the whole CLIPPING_NOTEBOOK element, so the getter then finds no uid and
                // returns null.
                XmlNode node = _properties.SelectSingleNode(AppSettingsManager.XPathDefaultClippingNotebook);
                if (node != null)
                {
                    node.ParentNode.RemoveChild(node);
                }
                UpdateProperties();
            }
        }

        /// <summary>
        /// Gets/sets the lastQuery 
        /// </summary>
        public string LastQuery
        {
            get
            {
                return GetValue(AppSettingsManager.XPathLastQuery);
            }
            set
            {
                LoadXmlProperties();
                SetValue(AppSettingsManager.XPathLastQuery, value);
                UpdateProperties();
            }
        }

        /// <summary>
        /// Gets/Sets the name of last saved search
        /// </summary>
        public string LastSavedSearchName
        {
            get
            {
                return GetValue(AppSettingsManager.XPathLastSavedSearch);
            }
            set
            {
                LoadXmlProperties();
                SetValue(AppSettingsManager.XPathLastSavedSearch, value);
                UpdateProperties();
            }
        }

        /// <summary>
        /// Gets/sets the Trash was selected 
        /// </summary>
        public bool WasTrashSelected
        {
            get
            {
                // Any nonzero integer counts as selected.
                return GetIntValue(AppSettingsManager.XPathWasTrashSelected, 0) != 0;
            }
            set
            {
                LoadXmlProperties();
                SetValue(AppSettingsManager.XPathWasTrashSelected, value ? 1 : 0);
                UpdateProperties();
            }
        }

        /// <summary>
        /// Gets/Sets the auto sync minutes interval.
        /// If the interval is 0, then no auto sync.
        /// </summary>
        public int AutoSyncInterval
        {
            get
            {
                return GetIntValue(AppSettingsManager.XPathAutoSyncInterval, 0);
            }
            set
            {
                LoadXmlProperties();
                SetValue(AppSettingsManager.XPathAutoSyncInterval, value);
                UpdateProperties();
            }
        }

        /// <summary>
        /// Gets/Sets whether auto sync is enabled.
        /// </summary>
        public bool EnableAutoSync
        {
            get
            {
                // Only the exact value 1 enables auto sync, unlike WasTrashSelected, which accepts
                // any nonzero value.
                return GetIntValue(AppSettingsManager.XPathEnableAutoSync, 0) == 1;
            }
            set
            {
                LoadXmlProperties();
                SetValue(AppSettingsManager.XPathEnableAutoSync, value ? 1 : 0);
                UpdateProperties();
            }
        }

        /// <summary>
        /// Update properies after a set operation
        /// </summary>
        private void UpdateProperties()
        {
            // Saves the entire document, not only the changed node; nothing is saved when no
            // document has been loaded.
            if (_enBase != null && _properties != null)
                _enBase.SaveProperties(null, _properties.InnerXml);
        }

        /// <summary>
        /// Get and sets the list of expanded tags.
        /// If null expanded tags is not set.
        /// </summary>
        public HashSet<int> ExpandedTags
        {
            get
            {
                // Parses a comma-separated list: "3,x,7,3" gives {3, 7}, because non-integers are
                // skipped and duplicates collapse. An empty set is returned, never null.
                string tagsLine = GetValue(AppSettingsManager.XPathExpandedTags);
                HashSet<int> tags = new HashSet<int>();
                if (!string.IsNullOrEmpty(tagsLine))
                {
                    string[] items = tagsLine.Split(',');
                    int idx;
                    foreach (var item in items)
                    {
                        if (int.TryParse(item, out idx))
                        {
                            tags.Add(idx);
                        }
                    }
                }
                return tags;
            }
            set
            {
                // A null value is stored as an empty string, which the getter reads back as an
                // empty set.
                string tagsLine = string.Empty;
                if (value != null)
                {
                    foreach (var item in value)
                    {
                        // Joins the items with commas in the set's enumeration order, so {4, 9}
                        // becomes "4,9".
                        tagsLine += string.IsNullOrEmpty(tagsLine) ?
                            item.ToString() : "," + item;
                    }
                }
                LoadXmlProperties();
                SetValue(AppSettingsManager.XPathExpandedTags, tagsLine);

                UpdateProperties();
            }
        }

        public bool ShowAds
        {
            get
            {
                // Defaults to 1, so ads show when the attribute has never been written.
                return GetIntValue(AppSettingsManager.XPathShowAds, 1) == 1;
            }
            set
            {
                LoadXmlProperties();

                SetValue(AppSettingsManager.XPathShowAds, value ? 1 : 0);
                UpdateProperties();
            }
        }

        private void SetValue(string xPath, object value)
        {
            if (_properties != null)
            {
                // Null is written as an empty string, so GetValue later returns "" rather than
                // null for that path.
                if (value == null)
                {
                    value = string.Empty;
                }
                XmlNode node = _properties.SelectSingleNode(xPath);
                if (node != null)
                {
                    // An element receives the value as its text, and an attribute receives it as
                    // its value.
                    if (node is XmlElement)
                    {
                        node.InnerText = value.ToString();
                    }
                    else
                    {
                        node.Value = value.ToString();
                    }
                }
                else
                {
                    // Builds a missing path one segment at a time. "/DATABASE/SYNC/@ontime" splits
                    // into "", "DATABASE", "SYNC" and "@ontime": the empty segment is skipped, the
                    // root is skipped, SYNC is found or created under it, and ontime is appended
                    // to SYNC as an attribute.
                    string[] nodes = xPath.Split('/');
                    XmlNode parentNode = _properties.DocumentElement;
                    for (int i = 0; i < nodes.Length; i++)
                    {
                        if (!string.IsNullOrEmpty(nodes[i]))
                        {
                            string nodeName = nodes[i].Trim();
                            if (_properties.DocumentElement != null && nodeName == _properties.DocumentElement.Name)
                            {// Skip sinse the root node always exists. Need for partial xpath as /USER_SETTINGS/HAS_SEEN_INSTRUCTIONS/@HAS_SEEN_INSTRUCTIONS
                                continue;
                            }
                            else if (nodeName.StartsWith("@"))
                            {
                                // An attribute segment is taken to be the last in the path; it is
                                // appended with the value and parentNode does not move past it.
                                nodeName = nodeName.TrimStart('@');
                                XmlAttribute attr = _properties.CreateAttribute(nodeName);
                                attr.Value = value.ToString();
                                if (parentNode != null)
                                {
                                    parentNode.Attributes.Append(attr);
                                }
                            }
                            else
                            {
                                if (parentNode != null)
                                {
                                    XmlNodeList nodelist = parentNode.SelectNodes(nodeName);
                                    XmlElement curnode;
                                    // An existing child is reused only when exactly one element
                                    // has that name; with none or several, a new element is
                                    // created.
                                    if (nodelist != null && nodelist.Count == 1)
                                    {
                                        curnode = (XmlElement)nodelist[0];
                                    }
                                    else
                                    {
                                        curnode = _properties.CreateElement(nodeName);
                                    }
                                    // Calling AppendChild on a child that is already present moves
                                    // it to the end of its parent instead of duplicating it.
                                    parentNode.AppendChild(curnode);
                                    parentNode = curnode;
                                    // Only the last segment of an element path receives the value
                                    // as its text.
                                    if (i == nodes.Length - 1)
                                    {
                                        curnode.InnerText = value.ToString();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when no document is loaded or the path matches no node; otherwise returns
        /// element text or attribute value.
        /// </summary>
        private string GetValue(string xPath)
        {
            if (_properties != null)
            {
                XmlNode node = _properties.SelectSingleNode(xPath);
                if (node != null)
                {
                    if (node is XmlElement)
                    {
                        return node.InnerText;
                    }
                    else
                    {
                        return node.Value;
                    }
                }
            }
            return null;
        }

        private int GetIntValue(string xPath, int defaultValue)
        {
            string svalue = GetValue(xPath);
            int res = defaultValue;
            if (!string.IsNullOrEmpty(svalue))
            {
                // On a parse failure TryParse overwrites res with 0, so an unparsable value gives
                // 0, not defaultValue. For example, ShowAds reads a stored "yes" as false.
                int.TryParse(svalue, out res);
            }
            return res;
        }
        #endregion
    }
}

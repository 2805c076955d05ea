using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Evernote.Core.Entities;
using Evernote.Core.NativeObjects;
using Evernote.Common.Constants;
using Evernote.Common.Logging;
using Attribute = Evernote.Core.Entities.Attribute;

namespace Evernote.Core.Managers
{
    /// <summary>
    /// This class represent attribute manager class, which is used to manage current user attributes
    /// </summary>
    public class AttributeManager : BaseManager
    {
        #region constants

        #region Query strings

        /// <summary>
        /// Searches for a note whose content contains any image resource as a resource:image/*. 
        /// Currently this does not match on various rich text attachments, e.g. an ink note 
        /// or a LaTex equation, even though these rich texts can actually include images.
        /// </summary>
        private const string _containsImages = "resource:image/*";

        /// <summary>
        /// Searches for a note whose content contains a recorded audio resource as a resource:audio/*.
        /// </summary>
        private const string _containsAudio = "resource:audio/*";

        /// <summary>
        /// Searches for a note whose content contains an ink note by checking if the note contains an 
        /// attached resource that has application/vnd.evernote.ink as its MIME type.
        /// </summary>
        private const string _containsInk = "resource:application/vnd.evernote.ink";

        /// <summary>
        /// Searches for encrypted text, using encryption:.
        /// </summary>
        private const string _containsEncrypted = "encryption:";

        /// <summary>
        /// Searches for a note whether the note has any to-do flag in its content, todo:*.
        /// </summary>
        private const string _containsToDo = "todo:*";

        /// <summary>
        /// Searches for a note whether the note has a to-do flag in its content and it hasn't verified 
        /// as done as todo:false.
        /// </summary>
        private const string _containsUnfinishedToDo = "todo:false";

        /// <summary>
        /// Searches for a note whether the note has a to-do flag in its content and it has verified as 
        /// done as todo:true.
        /// </summary>
        private const string _containsFinishedToDo = "todo:true";

        /// <summary>
        /// Searches for a note whether the note has a file attachment as: attachment:true.
        /// </summary>
        private const string _containsAttachment = "attachment:true";

        /// <summary>
        /// Searches for a note that has been emailed by the user (sent via outbound SMTP).
        /// </summary>
        private const string _sourceEmailed = "source:mail.smtp";

        /// <summary>
        /// Searches for a note whether the note was received via email to the user's private 
        /// (non-shared) address.
        /// </summary>
        private const string _sourceEmail = "source:mail.clip";

        /// <summary>
        /// Searches for a note whether the note was clipped from the web via the web clipper extensions.
        /// </summary>
        private const string _sourceWeb = "source:web.clip";

        /// <summary>
        /// Searches for a note whether the note was created from a mobile device.
        /// </summary>
        private const string _sourceMobile = "source:mobile.*";

        /// <summary>
        /// Searches for a note whether the note was created from any desktop application.
        /// </summary>
        private const string _sourceDesktopApplication = "source:app.*";
        #endregion

        /// <summary>
        /// Queries in this list can be combined; any sub-query not listed makes its parent allow
        /// only one selected item.
        /// </summary>
        private static readonly string[] _notMutuallyExlusiveAttributes = new[]{ 
                                                                                        _containsImages,
                                                                                        _containsAudio,                
                                                                                        _containsInk,                  
                                                                                        _containsEncrypted,            
                                                                                        _containsToDo,                 
                                                                                        _containsUnfinishedToDo,       
                                                                                        _containsFinishedToDo,         
                                                                                        _containsAttachment,           
                                                                                        _sourceEmailed,                
                                                                                        _sourceEmail,                  
                                                                                        _sourceWeb,                    
                                                                                        _sourceMobile,                 
                                                                                        _sourceDesktopApplication,     
                                                                                       };
        #endregion
        #region methods

        /// <summary>
        /// Checks if filter is mutually exclusive
        /// </summary>
        /// <param name="query">filter query</param>
        /// <returns>true is filter is mutually exclusive, false otherwise</returns>
        public static bool IsAttributeMutuallyExlusive(string query)
        {
            return !_notMutuallyExlusiveAttributes.Contains(query);
        }

        #endregion

        /// <summary>
        /// Current atributes
        /// </summary>
        public Attribute RootAttribute
        {
            get;
            private set;
        }
        #region constructors

        /// <summary>
        /// Initializes a new instance of the AttributeManager class using the specified facade
        /// </summary>
        /// <param name="facade">facade member</param>
        public AttributeManager(Facade facade)
            : base(facade)
        {
            RootAttribute = null;
        }

        #endregion

        #region Loading

        /// <summary>
        /// Creates a complete list of available attributes via user launch or login
        /// </summary>
        public void LoadAttributes()
        {
            try
            {
                // Loading happens once; ClearAttributes must run before attributes can be
                // reloaded.
                if (RootAttribute != null)
                {
                    return;
                }

                RootAttribute = new Attribute();

                string newQueryMd5 = null;

                // The definitions file next to the application is the source of truth whenever its
                // MD5 differs from the one saved in the database.
                string path = Path.Combine(ApplicationConstants.ApplicationDirectory, ApplicationConstants.AttributesDefinitionFile);

                bool useExisting = true;

                // Without the file the database copy is used as it is.
                if (File.Exists(path))
                {
                    string localMD5 = this.CurrentENBase.GetQueriesMd5();

                    // will be null if db do not exists
                    if (localMD5 == null)
                    {
                        useExisting = false;
                    }
                    else
                    {
                        byte[] newFile = File.ReadAllBytes(path);

                        newQueryMd5 = this.CurrentENBase.CreateMD5(newFile);

                        // if MD5 changed we should parse file and save it to database
                        if (newQueryMd5 != localMD5)
                        {
                            useExisting = false;
                        }
                    }
                }                

                if (useExisting)
                {
                    LoadAttributesFromENBase();
                }
                else
                {
                    // if md5 not calculated because db do not exists
                    if (newQueryMd5 == null)
                    {
                        byte[] newFile2 = File.ReadAllBytes(path);

                        newQueryMd5 = this.CurrentENBase.CreateMD5(newFile2);
                    }
                    LoadAttributesFromXml(path, newQueryMd5);
                }
            }
            catch (System.Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Set root attribute which is read from xml file.
        /// </summary>
        /// <param name="path">File name which contains XML data</param>
        private void LoadAttributesFromXml(string path, string md5)
        {
            // Start reading XML file.
            XmlDocument attributesDoc = new XmlDocument();
            attributesDoc.Load(path);

            Attribute root;

            // Set initial attribute
            if (attributesDoc.DocumentElement != null)
            {
                // For each XML child (subattributes), start constructing them.
                XmlNodeList attributesList = attributesDoc.DocumentElement.ChildNodes;

                // Create root attribute.
                root = new Attribute();

                foreach (XmlNode node in attributesList)
                {
                    if (node.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }
                    // Top-level nodes get no Parent, so SaveAttributeToENBase stores them without
                    // a parent query and they load back as roots.
                    Attribute attribute = ProcessXmlNode(node);
                    root.SubAttributes.BaseAdd(attribute);
                }

                Transaction transaction = this.Facade.TransactionManager.CreateTransaction();

                // Old queries are deleted, new ones saved and the MD5 stored in one transaction,
                // so a failed commit leaves the old set and its MD5 together.
                try
                {
                    DeleteAttributesFromENBase(transaction);
                    SaveAttributesToENBase(transaction, root);

                    CurrentENBase.SetQueriesMd5(transaction, md5);

                    // RootAttribute takes the parsed tree only after a successful commit; if it
                    // fails, RootAttribute stays an empty root.
                    if (transaction.Commit())
                    {
                        RootAttribute = root;
                    }
                }
                finally
                {
                    if (transaction != null)
                    {
                        transaction.Dispose();
                    }
                }
            }
        }

        private void SaveAttributesToENBase(Transaction transaction, Attribute root)
        {
            if (root != null && transaction != null && root.SubAttributes != null)
            {
                foreach (Attribute attr in root.SubAttributes)
                {
                    SaveAttributeToENBase(transaction, attr);
                }
            }
        }

        private int SaveAttributeToENBase(Transaction transaction, Attribute attr)
        {
            // The Uid is set before children are saved, because each child reads its parent's Uid
            // to link to it.
            attr.Uid = CurrentENBase.CreateQuery(transaction, attr.Name);

            if (attr.Query != null)
            {
                CurrentENBase.SetQueryQuery(transaction, attr.Uid, attr.Query);
            }

            // A parent Uid of 0 means no parent link is written.
            if (attr.Parent != null && attr.Parent.Uid != 0)
            {
                CurrentENBase.SetParentQuery(transaction, attr.Uid, attr.Parent.Uid);
            }

            List<int> subquiries = new List<int>();

            foreach (Attribute subAttr in attr.SubAttributes)
            {
                int subAttrUid = SaveAttributeToENBase(transaction, subAttr);
                // Children whose Uid comes back as 0 are left out of the parent's sub-query list.
                if (subAttrUid != 0)
                {
                    subquiries.Add(subAttrUid);
                }
            }
            if (subquiries.Count != 0)
            {
                CurrentENBase.SetSubQueries(transaction, attr.Uid, subquiries.ToArray());
            }

            return attr.Uid;
        }

        private void DeleteAttributesFromENBase(Transaction transaction)
        {
            //Delete all attributes
            int[] queries;
            CurrentENBase.GetQueries(out queries);

            CurrentENBase.DeleteQueries(transaction, queries);
        }

        /// <summary>
        /// Recursive function to process the XML and parse it into sub attributes.
        /// Adds the attribute, parses its children attribute, does this until XMLss file is completed.
        /// </summary>
        /// <param name="node">XML Node to process or add to our data module</param>
        /// <returns>The processed attribute.</returns>
        private static Attribute ProcessXmlNode(XmlNode node)
        {
            // Process this attribute with attributes.
            Attribute attribute = new Attribute();
            // Every node needs a "title" attribute; a missing one throws, which LoadAttributes
            // logs, leaving RootAttribute empty.
            attribute.Name = node.Attributes["title"].Value;

            if (node.Attributes["query"] != null)
            {
                attribute.Query = node.Attributes["query"].Value;
            }

            // Check for sub nodes
            if (node.HasChildNodes)
            {
                XmlNodeList childAttrNodeList = node.ChildNodes;

                foreach (XmlNode childAttrNode in childAttrNodeList)
                {
                    // Only "item" children become sub-attributes; other child nodes are ignored.
                    if (childAttrNode.Name == "item")
                    {
                        // Recursion call to self and process next set of attributes
                        Attribute childAttr = ProcessXmlNode(childAttrNode);
                        childAttr.Parent = attribute;
                        if (!string.IsNullOrEmpty(childAttr.Query) && IsAttributeMutuallyExlusive(childAttr.Query) && !attribute.AllowOnlyOneItemsSelect)
                        {
                            attribute.AllowOnlyOneItemsSelect = true;
                        }
                        attribute.SubAttributes.BaseAdd(childAttr);
                    }
                }
            }

            // return attribute processed
            return attribute;
        }

        /// <summary>
        /// Load all root attributes from database
        /// </summary>
        private void LoadAttributesFromENBase()
        {
            //Add all root attributes
            int[] attrq;
            CurrentENBase.GetQueries(out attrq);

            foreach (int uid in attrq)
            {
                // Queries with parent 0 are roots; their children are loaded by CreateAttribute,
                // not by this loop.
                if (CurrentENBase.GetParentCategory(uid) == 0)
                {
                    RootAttribute.SubAttributes.BaseAdd(CreateAttribute(uid));
                }
            }
        }

        /// <summary>
        /// Create an attribute from Queriy uid and also load this query's subcategories.
        /// </summary>
        /// <param name="uid">Attribute to set</param>
        /// <returns>An attribute</returns>
        private Attribute CreateAttribute(int uid)
        {
            Attribute attribute = new Attribute()
            {
                Uid = uid,
                Name = CurrentENBase.GetDisplayName(uid),
                Query = CurrentENBase.GetQueryQuery(uid)
            };

            int[] notes;
            CurrentENBase.GetQueryNotes(uid, out notes);

            attribute.Notes.AddRange(notes);

            // Bring all subCategories [recursively]
            int[] subcats;
            CurrentENBase.GetSubCategories(uid, out subcats);
            foreach (int notebookUid in subcats)
            {
                Attribute subAttr = CreateAttribute(notebookUid);
                subAttr.Parent = attribute;
                // One mutually exclusive child is enough to make the parent single-select; queries
                // that are empty or null never count.
                if (!string.IsNullOrEmpty(subAttr.Query) && IsAttributeMutuallyExlusive(subAttr.Query) && !attribute.AllowOnlyOneItemsSelect)
                {
                    attribute.AllowOnlyOneItemsSelect = true;
                }
                attribute.SubAttributes.BaseAdd(subAttr);
            }

            return attribute;
        }

        #endregion

        public void ClearAttributes()
        {
            RootAttribute = null;
        }
}
}

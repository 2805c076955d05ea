/*
 * Keeps one lazily created, shared holder of attribute data for the UI. It holds a list whose
 * first entry is a placeholder attribute (Uid 0, empty name), and it reaches the attribute
 * manager's tree. GetRootAttributes loads the tree when connected and no root is loaded yet. Once
 * per distinct root object it swaps each attribute's name for a localized resource string and
 * records query-to-name pairs in the current context. UpdateAttributeSource trims the list back to
 * its first entry and makes sure a Uid 0 entry exists. It then hands the parentless attributes to
 * each remaining entry's sub-attribute list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Evernote.Common;

using Evernote.Core.Entities;
using Evernote.Core.Helpers;
using Evernote.Core.Managers;
using Evernote.Common.Logging;
using Evernote.UI.Controllers;
using Attribute = Evernote.Core.Entities.Attribute;


namespace Evernote.UI
{
	public class AttributeController
	{
		private static readonly object _instanceSync = new object();
		private static AttributeController _instance;

		private readonly AttributeManager _attributeManager;
		private readonly AttributeListSource _attributes;
		/// <summary>
		/// The root object whose subtree names were already localized, so renaming runs once per
		/// root object.
		/// </summary>
		private Attribute _namedRoot;
		public IListHelper<Attribute> Attributes { get { return _attributes; } }

		public static AttributeController Instance
		{
			get
			{
				// Checked outside the lock so the common path skips locking, and checked again
				// inside so two threads racing past the first check create only one instance.
				if (_instance == null)
				{
					lock (_instanceSync)
					{
						if (_instance == null)
							_instance = new AttributeController();
					}
				}
				return _instance;
			}
		}

		private AttributeController()
		{
			_attributeManager = ApplicationController.Instance.Facade.AttributeManager;
			// The list starts with a single placeholder entry, which UpdateAttributeSource keeps
			// as the entry that receives the root attributes.
			_attributes = new AttributeListSource()
							  {
								  new Attribute()
									  {
										  Uid = 0,
										  Name = string.Empty
									  }
							  };
		}

		public void UpdateAttributeSource(IEnumerable<Attribute> attributes)
		{
			if (Attributes != null && Attributes.Count > 0)
			{
				if (Attributes.Count > 1)
				{
					// Walks backward and stops before index 0, so every entry but the first is
					// removed; going backward keeps the remaining indices valid while removing.
					for (int i = Attributes.Count - 1; i > 0; i--)
					{
						Attributes.BaseRemove(Attributes[i]);
					}
				}

				// If the surviving first entry is not the Uid 0 placeholder, one is appended, so
				// the list may then hold two entries.
				if (Attributes.FirstOrDefault(a => a.Uid == 0) == null)
				{
					Attributes.BaseAdd(new Attribute()
					{
						Uid = 0,
						Name = string.Empty
					});
				}
				if (attributes != null)
				{
					// Only attributes with no Parent are passed on; e.g. A and B with child A1
					// under A gives [A, B].
					Attribute[] roots = attributes.Where(attribute => attribute.Parent == null).ToArray();
					foreach (Attribute attribute in Attributes)
					{
						attribute.SubAttributes.Update(roots);
					}
				}
				else
				{
					foreach (Attribute attribute in Attributes)
					{
						attribute.SubAttributes.Update(null);
					}
				}
			}
		}

		public System.Collections.Generic.IEnumerable<Evernote.Core.Entities.Attribute> GetRootAttributes()
		{
			try
			{
				if (_attributeManager.Facade.Connected)
				{
					if(_attributeManager.RootAttribute == null)
					{
						_attributeManager.LoadAttributes();
					}
					if (_attributeManager.RootAttribute != null )
					{
						// Compared by reference, so a freshly loaded root triggers renaming; the
						// query map is cleared first so pairs from the previous root do not
						// linger.
						if (!ReferenceEquals(_namedRoot, _attributeManager.RootAttribute))
						{
							ApplicationController.Instance.CurrentContext.QueryToAttributeString.Clear();
							for (int i = 0; i < _attributeManager.RootAttribute.SubAttributes.Count; i++)
							{
								SetAttributeName(_attributeManager.RootAttribute.SubAttributes[i]);
							}
							_namedRoot = _attributeManager.RootAttribute;
						}
						// Returns the root's children rather than the root; null comes back when
						// disconnected, when loading leaves no root, or on any logged exception.
						return _attributeManager.RootAttribute.SubAttributes;
					}
				}
				return null;
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
				return null;
			}
		}

		private static void SetAttributeName(Attribute attribute)
		{
			// The resource key is "Attribute" plus the name with hyphens, spaces and dots removed;
			// e.g. "Due Date" looks up "AttributeDueDate". If no string is found, the name is left
			// unchanged.
			string attrName = Properties.Resources.ResourceManager.GetString("Attribute" + attribute.Name
				.Replace("-", string.Empty).Replace(" ", string.Empty).Replace(".", string.Empty), Properties.Resources.Culture);
			if (!string.IsNullOrEmpty(attrName))
			{
				attribute.Name = attrName;
				if (!string.IsNullOrEmpty(attribute.Query))
				{
					ApplicationController.Instance.CurrentContext.QueryToAttributeString.AddStringForQuery(attribute.Query, attrName);
				}
			}

			// Recurses into the children whether or not this attribute was renamed.
			if (attribute.SubAttributes.Count > 0)
			{
				for (int i = 0; i < attribute.SubAttributes.Count; i++)
				{
					SetAttributeName(attribute.SubAttributes[i]);
				}
			}
		}
	}
}

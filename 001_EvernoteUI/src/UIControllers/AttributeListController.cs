using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Evernote.Common.Logging;
using Evernote.UI.Controls;
using Evernote.UI.Entities;
using Attribute = Evernote.Core.Entities.Attribute;

namespace Evernote.UI.UIControllers
{
	/// <summary>
	/// Controller of the side panel's attribute list: it shows the attributes AttributeController
	/// keeps, and the attributes the user selects narrow the note list's query.
	/// </summary>
	public class AttributeListController : BaseController<AttributeList>
	{
		public AttributeListController(AttributeList control) : base(control)
		{
			control.Attributes = AttributeController.Instance.Attributes;
			AddHandler(control.lstAttributes, Selector.SelectionChangedEvent, new SelectionChangedEventHandler(lstAttributes_SelectionChanged));
			Facade.OnAfterDatabaseOpen += Facade_OnAfterDatabaseOpen;
			if (Facade.Connected)
			{
				LoadAttributes();
			}
		}

		/// <summary>
		/// The attributes are read from the database once it is open.
		/// </summary>
		private void Facade_OnAfterDatabaseOpen()
		{
			Invoke(new Action(LoadAttributes));
		}

		private static void LoadAttributes()
		{
			AttributeController.Instance.UpdateAttributeSource(AttributeController.Instance.GetRootAttributes());
		}

		/// <summary>
		/// The selected attributes become the query's included attributes.
		/// </summary>
		private void lstAttributes_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				// The attribute tokens of the query are replaced by the queries of the selected
				// attributes (a group such as "Created" has none); the other tokens stay.
				QueryDefinition query = QueryDefinition.Instance;
				List<QueryToken> oldAttributes = query.IncludedAttributes;
				QueryTokens tokens = new QueryTokens();
				IEnumerable<QueryToken> newAttributes = _control.lstAttributes.SelectedItems.OfType<Attribute>()
					.SelectMany(attribute => QueryStringParser.ParseQuery(attribute.Query).Tokens);
				foreach (QueryToken token in query.GetTokensSnapshot().Where(t => !oldAttributes.Contains(t)).Concat(newAttributes))
				{
					tokens.Add(token);
				}
				query.QueryTokens = tokens;
				query.FireQueryDefinitionChangedEvent(QueryDefinition.ReasonOfChange.IncludedAttributes, ReloadNotesPolicy.Reload);
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}
	}
}

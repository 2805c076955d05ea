using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Evernote.UI.Controls;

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
		}

		/// <summary>
		/// The selected attributes become the query's included attributes.
		/// </summary>
		private void lstAttributes_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			throw new NotImplementedException("ROUND2B");
		}
	}
}

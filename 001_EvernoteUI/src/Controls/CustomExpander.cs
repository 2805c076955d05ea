using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;

namespace Evernote.UI.Controls
{
	/// <summary>
	/// Expander with custom template 
	/// with own drop down button
	/// </summary>
	[TemplatePart(Name = "PART_DropDown", Type = typeof(ButtonBase))]
	public class CustomExpander : Expander
	{
		public static readonly DependencyProperty FlowDirectionDropDownProperty = DependencyProperty.Register("FlowDirectionDropDown", typeof(FlowDirection), typeof(CustomExpander), new FrameworkPropertyMetadata(FlowDirection.LeftToRight));

		/// <summary>
		/// FlowDirection for drop down button. 
		/// </summary>
		/// <remarks>
		/// For expander in NoteEditor, when FlowDirection is RightToLeft, 
		/// drop down button has incorrect FlowDirection.
		/// </remarks>
		public FlowDirection FlowDirectionDropDown
		{
			get { return (FlowDirection)GetValue(FlowDirectionDropDownProperty); }
			set { SetValue(FlowDirectionDropDownProperty, value); }
		}

		ButtonBase _dropDown;

		/// <summary>
		/// Searching button defined in style as PART_DropDown
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// Looks up the part by name in the template; templates without PART_DropDown simply
			// get no click toggle.
			_dropDown = Template.FindName("PART_DropDown", this) as ButtonBase;
			if (_dropDown != null)
			{
				_dropDown.Click += dropDown_Click;
			}
		}

		/// <summary>
		/// Toggle value in _dropDown click event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void dropDown_Click(object sender, RoutedEventArgs e)
		{
			IsExpanded = !IsExpanded;
		}

		public CustomExpander()
			: base()
		{
		}
	}
}

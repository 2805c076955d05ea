using System.Windows.Controls;

namespace Evernote.UI.Controls
{
	public class CustomCheckBox : CheckBox
	{
		/// <summary>
		/// Ignores key presses while not focusable, so a checkbox made non-focusable cannot be
		/// toggled by keyboard while it still holds focus.
		/// </summary>
		protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
		{
			// when user click on CheckBox with Permission and make is Disabled.
			// the CheckBox has focus :(((((((((((((((((
			if (Focusable)
				base.OnKeyDown(e);
		}
	}
}

/*
 * A settings bag of window decoration flags.
 */
using System.Windows;

namespace Evernote.UI.Dialogs
{
	public class DecorationOptions
	 {
		 public bool SetTitle { get; set; }

		 public WindowStartupLocation? WindowStartupLocation { get; set; }

		 public bool SetResizeMode { get; set; }

		 public bool ShowInTaskBar { get; set; }

		 /// <summary>
		 /// Builds a new instance on each read, with the title and resize mode on, taskbar display
		 /// off, and no startup location.
		 /// </summary>
		 public static DecorationOptions DefaultOptions
		 {
		 	get
		 	{
				return new DecorationOptions
				       	{
							SetTitle = true,
							SetResizeMode = true,
							ShowInTaskBar = false,
				       	};
		 	}
		 }
	 }
}

/*
 * Code-behind for the clipper window: it builds the XAML-defined content, then creates a
 * ClipperController bound to this window and exposes it through Controller.
 */
namespace Evernote.UI
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Forms;
	using Microsoft.Win32;
	using Evernote.Common;
	using Evernote.UI.UIControllers;

	using Evernote.Core.Entities;
	using Evernote.Common.Utils;
	using Evernote.Common.Logging;
	public partial class ClipperWindow : System.Windows.Window
	{
		ClipperController _controller;
		public ClipperController Controller { get { return _controller; } }
		public ClipperWindow()
		{
			InitializeComponent();
			_controller = new ClipperController(this);
		}
	}
}

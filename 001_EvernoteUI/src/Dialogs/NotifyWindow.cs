/*
 * Notification window whose behavior lives in a NotifyWindowController created right after the
 * XAML loads. When that controller reports disposal, Controller is set to null.
 */
using Evernote.UI.Controllers;
using Evernote.UI.UIControllers;
using System;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Markup;

namespace Evernote.UI.Dialogs
{
	public partial class NotifyWindow : Window
	{
		public NotifyWindowController Controller
		{
			get;
			private set;
		}

		public NotifyWindow()
		{
			this.InitializeComponent();
			this.Controller = new NotifyWindowController(this);
			this.Controller.OnDisposed += new Action<BaseController<NotifyWindow>>(this._controller_OnDisposed);
		}

		private void _controller_OnDisposed(BaseController<NotifyWindow> obj)
		{
			// From here on Controller is null, so callers must check it before use.
			this.Controller = null;
		}
	}
}

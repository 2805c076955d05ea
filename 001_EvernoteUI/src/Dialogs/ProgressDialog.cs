/*
 * Progress dialog whose controller depends on ProgressDialogType. Export and SendEmail get their
 * own ProgressDialogController subclasses, and any other type gets the base
 * ProgressDialogController. The parameterless constructor passes Common. When the controller
 * reports disposal, Controller becomes null.
 */
using Evernote.UI.Controls;
using Evernote.UI.UIControllers;
using System;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Evernote.UI.Dialogs
{
	public partial class ProgressDialog : CustomDialog
	{
		public ProgressDialogController Controller
		{
			get;
			private set;
		}

		public ProgressDialog() : this(ProgressDialogType.Common)
		{
		}

		public ProgressDialog(ProgressDialogType type)
		{
			this.InitializeComponent();
			// Common and every type without its own case take the default branch.
			switch (type)
			{
			case ProgressDialogType.Export:
				this.Controller = new ExportProgressDialogController(this);
				break;
			case ProgressDialogType.SendEmail:
				this.Controller = new SendProgressDialogController(this);
				break;
			default:
				this.Controller = new ProgressDialogController(this);
				break;
			}
			this.Controller.OnDisposed += new Action<BaseController<ProgressDialog>>(this.Controller_OnDisposed);
		}

		private void Controller_OnDisposed(BaseController<ProgressDialog> obj)
		{
			this.Controller = null;
		}
	}
}

/*
 * Dialog that asks for proxy credentials. Once the XAML loads, it creates a
 * ProvideProxyCredentialsController bound to itself and exposes it through Controller. Subclasses
 * can replace the controller through the protected setter.
 */
using Evernote.UI.Controls;
using Evernote.UI.Properties;
using Evernote.UI.UIControllers;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Evernote.UI.Dialogs
{
	public partial class ProvideProxyCredentialsDialog : CustomDialog
	{
		public ProvideProxyCredentialsController Controller
		{
			get;
			protected set;
		}

		public ProvideProxyCredentialsDialog()
		{
			this.InitializeComponent();
			this.Controller = new ProvideProxyCredentialsController(this);
		}
	}
}

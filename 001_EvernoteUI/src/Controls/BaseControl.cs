using System;
using System.Windows;
using System.Windows.Controls;
using Evernote.UI.Dialogs;
using Evernote.UI.UIControllers;

namespace Evernote.UI.Controls
{
	/// <summary>
	/// Control that has controller
	/// </summary>
	public class BaseControl : UserControl
	{
		/// <summary>
		/// Called before the InitializeComponent() method
		/// </summary>
		internal static event Action<BaseControl> Constructed;

		/// <summary>
		/// Called in Initilized callback of BaseControl
		/// </summary>
		internal static event Action<BaseControl> BaseInitialized;

		/// <summary>
		/// Called in Loaded callback of BaseControl
		/// </summary>
		internal static event Action<BaseControl> BaseLoaded;

		/// <summary>
		/// Reference to the controller
		/// </summary>
		public BaseController ProtectedController
		{
			get;
			protected set;
		}

		/// <summary>
		/// Method for provide controller
		/// </summary>
		/// <typeparam name="T">Type of controller</typeparam>
		/// <returns>Controller</returns>
		public virtual T GetController<T>() where T : BaseController
		{
			// Throws InvalidCastException if the assigned controller is not a T; returns null when
			// none has been assigned.
			return (T) ProtectedController;
		}

		/// <summary>
		/// Constructed is raised here, before a derived constructor runs InitializeComponent, so
		/// handlers see an instance with no content yet.
		/// </summary>
		public BaseControl()
		{
			Initialized += BaseControl_Initialized;
			Loaded += BaseControl_Loaded;
			var handler = Constructed;
			if (handler != null)
				handler(this);
		}

		private void BaseControl_Initialized(object sender, EventArgs e)
		{
			// Each handler unsubscribes itself so the static BaseInitialized and BaseLoaded events
			// fire at most once per control, even if it is loaded again.
			Initialized -= BaseControl_Initialized;
			var handler = BaseInitialized;
			if (handler != null)
				handler(this);
		}

		private void BaseControl_Loaded(object sender, RoutedEventArgs e)
		{
			Loaded -= BaseControl_Loaded;
			var handler = BaseLoaded;
			if (handler != null)
				handler(this);
		}

		internal void AssignController(BaseController controller)
		{
			ProtectedController = controller;
		}
	}
}

/*
 * Attaches controllers to controls by type. A lazily built singleton listens to BaseControl's
 * static construction, initialization and load events. For each event it looks up the control's
 * exact runtime type in a map. It then creates, by reflection with the control as the only
 * constructor argument, each controller registered for that stage. A control that already has a
 * controller is skipped.
 */
using System;
using System.Collections.Generic;
using Evernote.UI.Controls;
using Evernote.Common.Logging;

namespace Evernote.UI.UIControllers
{
	public class ControllerMap
	{
		#region Static Things
		private static ControllerMap _instance;
		/// <summary>
		/// Double-checked locking on _sync, so concurrent first callers build one instance.
		/// </summary>
		public static ControllerMap Instance
		{
			get
			{
				if (_instance == null)
				{
					lock (_sync)
					{
						if (_instance == null)
							_instance = new ControllerMap();
					}
				}
				return _instance;
			}
		}
		#endregion

		private Dictionary<Type, List<ControllerInfo>> _map;

		private ControllerMap()
		{
			BaseControl.Constructed += BaseControl_Constructed;
			BaseControl.BaseLoaded += BaseControl_BaseLoaded;
			BaseControl.BaseInitialized += BaseControl_BaseInitialized;

			InitMap();
		}

		/// <summary>
		/// Only TagList and NotebookList are registered, both at ControlInitialized; other control
		/// types get nothing from this map.
		/// </summary>
		private void InitMap()
		{
			_map = new Dictionary<Type, List<ControllerInfo>>();

			List<ControllerInfo> infos = new List<ControllerInfo>();

			infos.Add(new ControllerInfo()
			{
				Controller = typeof(TaglistController),
				AssignTime = ControllerAssignTime.ControlInitialized
			});
			_map.Add(typeof(Controls.TagList), infos);

			infos = new List<ControllerInfo>();

			infos.Add(new ControllerInfo()
			{
				Controller = typeof(NotebookListController),
				AssignTime = ControllerAssignTime.ControlInitialized
			});
			_map.Add(typeof(Controls.NotebookList), infos);
		}

		void BaseControl_BaseInitialized(BaseControl obj)
		{
			try
			{
				this.InitControllers(obj, ControllerAssignTime.ControlInitialized);
			}
			catch (Exception exception)
			{
				Logger.Instance.Error(exception);
			}
		}

		void BaseControl_BaseLoaded(BaseControl obj)
		{
			try
			{
				this.InitControllers(obj, ControllerAssignTime.ControlLoaded);
			}
			catch (Exception exception)
			{
				Logger.Instance.Error(exception);
			}
		}

		void BaseControl_Constructed(BaseControl obj)
		{
			try
			{
				this.InitControllers(obj, ControllerAssignTime.Constructor);
			}
			catch (Exception exception)
			{
				Logger.Instance.Error(exception);
			}
		}

		private void InitControllers(BaseControl obj, ControllerAssignTime assignTime)
		{
			if (obj.ProtectedController != null)
				return;

			List<ControllerInfo> infos = GetControllerInfos(obj);

			if (infos != null)
			{
				// Within one stage, every matching entry is created and assigned in list order.
				foreach (ControllerInfo info in infos)
				{
					if (info.AssignTime == assignTime)
					{
						object value = Activator.CreateInstance(info.Controller, obj);
						if (value != null)
							obj.AssignController((BaseController)value);
					}
				}
			}
		}

		private List<ControllerInfo> GetControllerInfos(BaseControl obj)
		{
			List<ControllerInfo> list;
			// Lookup uses the exact runtime type, so a subclass of a registered control is not
			// matched.
			if (this._map.TryGetValue(obj.GetType(), out list))
				return list;
			else
				return null;
		}

		static object _sync = new object();
	}
}

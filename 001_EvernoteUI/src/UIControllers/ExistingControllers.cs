/*
 * Keeps a process-wide registry of controller instances, grouped by the Type each one was
 * registered under, so other code can find live controllers by type or by implemented interface. A
 * lazily created singleton holds one dictionary, and every read and write takes the same lock.
 * AddController first raises ControllerCreating, whose handlers can veto the registration through
 * a ref flag. It then stores the controller and raises ControllerCreated outside the lock.
 * RemoveController drops the controller from its list and disposes it if it implements
 * IDisposable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evernote.Common.Logging;
using Evernote.UI.Dialogs;
using Evernote.UI.UIControllers;
using Evernote.UI.Properties;
using Microsoft.Win32;

namespace Evernote.UI.UIControllers
{
	#region ExistingControllers

	public class ExistingControllers
	{
        /// <summary>
        /// A handler that sets cancel to true stops AddController from storing the controller and
        /// from raising ControllerCreated.
        /// </summary>
        public delegate void ControllerCreatingEventHandler(Type t, object controller, ref bool cancel);


        #region events

        public event Action<Type, object> ControllerCreated;
		public event ControllerCreatingEventHandler ControllerCreating;
		#endregion

		#region instancing

		private static ExistingControllers _instance = null;
		private static readonly object _instanceSync = new object();

		public static ExistingControllers Instance
		{
			get
			{
				// Double-checked locking: the outer test skips the lock once the instance exists,
				// and the inner test keeps two threads that both saw null from creating two
				// instances.
				if( _instance == null )
				{
					lock( _instanceSync )
					{
						if( _instance == null )
						{
							_instance = new ExistingControllers();
						}
					}
				}

				return _instance;
			}
		}

		#endregion

		#region members

		private Dictionary<Type, List<BaseController>> _controllers;
		private object _sync = new object();

		#endregion

		#region ctor

		private ExistingControllers()
		{
			_controllers = new Dictionary<Type, List<BaseController>>();
		}

		#endregion

		#region public

		public List<T> GetControllers<T>( )
		{
			lock( _sync )
			{
				var controllers = GetControllers( typeof( T ) );
				// Returns null, not an empty list, when nothing was registered under T; Cast
				// throws if a stored controller is not a T.
				return controllers == null ? null : controllers.Cast<T>( ).ToList( );
			}
		}

		public List<T> GetControllersDervedFromInterface<T>( )
		{
			Type interfaceType = typeof( T );
			if( !interfaceType.IsInterface )
			{
				throw new InvalidCastException( interfaceType + "is note interface" );
			}

			lock( _sync )
			{
				var controllerList = new List<T>( );
				foreach( var typeAndList in _controllers )
				{
					var type = typeAndList.Key;
					var interfaces = type.GetInterfaces( );
					// The test uses the registration key type, not each stored controller's
					// runtime type.
					if( interfaces != null && interfaces.Contains( interfaceType ) )
					{
						controllerList.AddRange( typeAndList.Value.Cast<T>( ) );
					}
				}
				return controllerList;
			}
		}

		public T GetController<T>( )
		{
			lock( _sync )
			{
				return (T)GetController( typeof( T ) );
			}
		}

		public List<BaseController> GetControllers( Type t )
		{
			lock( _sync )
			{
				List<BaseController> list;
				_controllers.TryGetValue( t, out list );
				return list;
			}
		}

		public object GetController( Type t )
		{
			lock( _sync )
			{
				List<BaseController> list = null;
				_controllers.TryGetValue( t, out list );
				// The first controller registered under a type wins: after adding A and then B,
				// this returns A until A is removed.
				if( list != null && list.Count > 0 )
				{
					return list[0];
				}
			}
			return null;
		}

		public void RemoveController( Type t, BaseController controller )
		{
			lock( _sync )
			{
				List<BaseController> list = null;
				_controllers.TryGetValue( t, out list );
				if( list != null )
				{
					list.Remove( controller );
				}
				// Dispose runs even when the controller was not found in the list for t.
				var disposable = controller as IDisposable;
				if( disposable != null )
				{
					disposable.Dispose( );
				}
			}
		}

		public void AddController( Type t, BaseController controller )
		{
			var cancel = false;
			if( ControllerCreating != null )
			{
				// Both events are raised outside the lock, so handlers may call back into the
				// registry.
				ControllerCreating( t, controller, ref cancel );
			}

			if( !cancel )
			{
				lock( _sync )
				{
					List<BaseController> list = null;
					_controllers.TryGetValue( t, out list );
					// Lists are created on first use and are never removed, even when emptied;
					// adding the same controller twice stores it twice.
					if( list == null )
					{
						list = new List<BaseController>( );
						_controllers.Add( t, list );
					}
					list.Add( controller );
				}

				if( ControllerCreated != null )
				{
					ControllerCreated( t, controller );
				}
			}
		}

		#endregion
	}

	#endregion
}

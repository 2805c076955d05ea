using System;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;
using Evernote.Common.Logging;

namespace Evernote.Core.Helpers
{
	public static class SafelyInvoker
	{
		#region BeginInvoke

		/// <summary>
		/// Defaults alwaysFromControl to true, so the call is always queued on the dispatcher.
		/// </summary>
		public static object BeginInvoke(Dispatcher dispatcher, Delegate method, DispatcherPriority priority, params object[] parameters)
		{
			return BeginInvoke(dispatcher, method, true, priority, parameters);
		}

		public static object BeginInvoke(Dispatcher dispatcher, Delegate method, params object[] parameters)
		{
			return BeginInvoke(dispatcher, method, true, DispatcherPriority.Normal, parameters);
		} 

		/// <summary>
		/// When alwaysFromControl is false and the caller is already on the dispatcher thread, the
		/// delegate runs directly on that thread.
		/// </summary>
		public static object BeginInvoke(Dispatcher dispatcher, Delegate method, bool alwaysFromControl, DispatcherPriority priority, params object[] parameters)
		{
			object retval = null;
			try
			{
				if (method == null)
				{
					// Thrown inside the try but not caught by it, since only
					// TargetInvocationException is handled.
					throw new NullReferenceException("method is null");
				}

				if (Logger.Instance.IsDebugEnabled)
				{
					Logger.Instance.Debug("SafelyInvoker.BeginInvoke " + method.Target + "." + method.Method + " from thread - " + Thread.CurrentThread.Name);
				}

				if (!dispatcher.CheckAccess() || alwaysFromControl)
				{
					// A null parameters array skips the dispatch entirely and returns null.
					if (parameters != null)
					{
						retval = dispatcher.BeginInvoke(method, priority, parameters);
					}
				}
				else
				{
					// Returns the result of the delegate, not a DispatcherOperation, so
					// callers must not assume a single return type.
					retval = method.DynamicInvoke(parameters);
				}

				if (Logger.Instance.IsDebugEnabled)
				{
					Logger.Instance.Debug(string.Format("SafelyInvoker.BeginInvoke Finished {0}.{1}", method.Target, method.Method));
				}
			}
			catch (TargetInvocationException ex)
			{
				// Exceptions thrown by the target are logged and swallowed, and the method returns
				// null.
				Logger.Instance.Error(ex);
			}

			return retval;
		}

		#endregion

		#region Invoke

		/// <summary>
		///     Invokes the dispatcher whether if its needed or not
		/// </summary>
		/// <param name="dispatcher">The input dispatcher</param>
		/// <param name="method">The delegate to invoke</param>
		/// <param name="priority">The dispatcher priority</param>
		/// <param name="parameters">Parameters of the method</param>
		/// <param name="enableDebugOutput">Whether debug log entries are written</param>
		/// <returns>The actual result of the method</returns>
		public static object Invoke(Dispatcher dispatcher, bool enableDebugOutput, DispatcherPriority priority, Delegate method, params object[] parameters)
		{
			object retval = null;
			try
			{
				if (method == null)
				{
					throw new NullReferenceException("method is null");
				}

				bool writeDebug = enableDebugOutput && Logger.Instance.IsDebugEnabled;
				if (writeDebug)
				{
					Logger.Instance.Debug("SafelyInvoker.Invoke " + method.Target + "." + method.Method + " from thread - " + Thread.CurrentThread.Name);
				}

				if (!dispatcher.CheckAccess())
				{
					// Off the UI thread, a null parameters array means nothing is invoked.
					if (parameters != null)
					{
						retval = dispatcher.Invoke(method, priority, parameters);
					}
				}
				else
				{
					retval = method.DynamicInvoke(parameters);
				}

				if (writeDebug)
				{
					Logger.Instance.Debug(string.Format("SafelyInvoker.Invoke Finished {0}.{1} ", method.Target, method.Method));
				}
			}
			catch (TargetInvocationException ex)
			{
				Logger.Instance.Error(ex);
			}
			return retval;
		}

		public static object Invoke(Dispatcher dispatcher, DispatcherPriority priority, Delegate method, params object[] parameters)
		{
			return Invoke(dispatcher, true, priority, method, parameters);
		}

		public static object Invoke(Dispatcher dispatcher, bool enableDebugOutput, Delegate method, params object[] parameters)
		{
			return Invoke(dispatcher, enableDebugOutput, DispatcherPriority.Normal, method, parameters);
		}
		
		public static object Invoke(Dispatcher dispatcher, Delegate method, params object[] parameters)
		{
			return Invoke(dispatcher, true, DispatcherPriority.Normal, method, parameters);
		}

		#endregion
	}
}

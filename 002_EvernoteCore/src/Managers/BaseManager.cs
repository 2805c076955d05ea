/*
 * Base for managers bound to one Facade. The constructor rejects null and passes itself to
 * RegisterManager, and CurrentENBase reads through the facade. Dispose logs and sets _disposed.
 * The finalizer calls Dispose only while that flag is false and logs any exception, so an override
 * that skips base.Dispose is disposed again from the finalizer.
 */
using System;
using Evernote.Common.Logging;

namespace Evernote.Core.Managers
{
	public abstract class BaseManager : IDisposable
	{
		private readonly Facade _facade;
		#region Constructors
		protected BaseManager(Facade facade)
		{
			if (facade == null)
			{
				throw new ArgumentNullException("facade");
			}
			_facade = facade;
			_facade.RegisterManager(this);
		}
		#endregion

		#region Properties

		protected NativeObjects.ENBase CurrentENBase
		{
			get { return _facade.CurrentENBase; }
		}

		public Facade Facade
		{
			get { return _facade; }
		}

		protected bool _disposed;
		#endregion

		#region Public methods
		public virtual void Dispose()
		{
			Logger.Instance.Info(string.Format("Disposing Manager [{0}]", GetType()));
			_disposed = true;
		}

		~BaseManager()
		{
			try
			{
				if (!_disposed)
					Dispose();
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}
		#endregion
	}
}

/*
 * Wraps a pointer to a native instance and frees it through a static method marked with the
 * Destructor attribute on the runtime subclass. Dispose gets that method from FindDestructor,
 * which caches one MethodInfo per subclass type in a shared dictionary under a static lock.
 * Dispose then invokes it under a per-instance lock and zeroes the pointer. The implicit
 * conversion to IntPtr lets subclasses pass the object itself to their extern functions, and the
 * finalizer runs the same Dispose path for objects never disposed explicitly.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Evernote.Common.Logging;

namespace Evernote.Core.Base
{
    public class NativeObject : IDisposable
    {
        /// <summary>
        /// Per-type cache of destructor methods, shared by all instances and guarded by _sync; only
        /// types where a destructor was found get an entry, so other types are searched again on
        /// each call.
        /// </summary>
        private static Dictionary<Type, MethodInfo> _destructors = new Dictionary<Type, MethodInfo>();
        private static object _sync = new object();
        private bool _disposed = false;
        protected IntPtr _nativeInstance;
        private object sync = new object();

        public NativeObject()
        {
        }

        public NativeObject(IntPtr instance)
        {
            _nativeInstance = instance;
        }

        public bool IsDisposed
        {
            get { return _disposed; }
        }

        /// <summary>
        /// A null wrapper converts to IntPtr.Zero, so native calls receive a null pointer instead
        /// of throwing.
        /// </summary>
        public static implicit operator IntPtr(NativeObject nativeClass)
        {
            if (nativeClass == null)
            {
                return IntPtr.Zero;
            }
            return nativeClass._nativeInstance;
        }

        public virtual void Dispose()
        {
            try
            {
                // Checked outside the lock to skip locking once disposed, and again inside because
                // another thread may finish disposing while this one waits.
                if (!_disposed)
                {
                    lock (sync)
                    {
                        if (!_disposed)
                        {
                            try
                            {
                                MethodInfo destructor = FindDestructor();
                                // With no destructor or a zero pointer nothing is freed, yet the
                                // object is still marked disposed below.
                                if (null != destructor && _nativeInstance != IntPtr.Zero)
                                {
                                    // The target is null because destructors are static externs;
                                    // if the call throws, _disposed stays false, so a later
                                    // Dispose or the finalizer tries again.
                                    destructor.Invoke(null, new object[] {_nativeInstance});
                                    _nativeInstance = IntPtr.Zero;
                                }
                                _disposed = true;
                            }
                            catch (TargetInvocationException ex)
                            {
                                Evernote.Common.Logging.Logger.Instance.Error(ex);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        private MethodInfo FindDestructor()
        {
            try
            {
                Type type = GetType();

                lock (_sync)
                {
                    if (_destructors.ContainsKey(type))
                    {
                        return _destructors[type];
                    }
                }

                // Public and private static methods of the runtime type are scanned for one
                // carrying exactly one Destructor attribute.
                MethodInfo[] methods = GetType().GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

                foreach (MethodInfo m in methods)
                {
                    var att = m.GetCustomAttributes(typeof (DestructorAttribute), false);
                    if (att.Length == 1)
                    {
                        lock (_sync)
                        {
                            if (!_destructors.ContainsKey(type))
                            {
                                _destructors.Add(type, m);
                                return m;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Evernote.Common.Logging.Logger.Instance.Error(ex);
            }
            return null;
        }

        ~NativeObject()
        {
            if (!_disposed)
            {
                this.Dispose();
            }
        }

        protected delegate void DestructorHandler(IntPtr instance);
    }
}

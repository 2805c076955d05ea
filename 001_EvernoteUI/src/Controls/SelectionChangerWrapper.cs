/*
 * Exposes a fixed set of non-public instance methods of a wrapped object by name. The constructor
 * resolves each MethodInfo once through reflection, and every public method invokes its cached
 * MethodInfo on that same object. A call whose method was not found does nothing.
 */
using System;
using System.Reflection;

namespace Evernote.UI.Controls
{
    public class SelectionChangerWrapper
    {
        private object _instance;
        private Type _selectionChangerType;

        private MethodInfo _begin;
        private MethodInfo _cancel;
        private MethodInfo _end;
        private MethodInfo _cleanup;
        private MethodInfo _cleanupDeferSelection;
        private MethodInfo _select;
        private MethodInfo _unselect;

        /// <summary>
        /// The instance must not be null, since its runtime type is read immediately.
        /// </summary>
        public SelectionChangerWrapper(object selectionChangerInstance)
        {
            _instance = selectionChangerInstance;
            _selectionChangerType = _instance.GetType();

            _begin = GetMethodInfo("Begin");
            _cancel = GetMethodInfo("Cancel");
            _cleanup = GetMethodInfo("Cleanup");
            _end = GetMethodInfo("End");
            _cleanupDeferSelection = GetMethodInfo("CleanupDeferSelection");
            _select = GetMethodInfo("Select");
            _unselect = GetMethodInfo("Unselect");
        }

        private MethodInfo GetMethodInfo(string methodName)
        {
            // Looks the method up by name alone; if the type had several non-public overloads with
            // that name, GetMethod would throw AmbiguousMatchException.
            return _selectionChangerType.GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic);
        }

        /// <summary>
        /// Returns null when the method was not found; exceptions thrown by the target arrive
        /// wrapped in TargetInvocationException.
        /// </summary>
        private object InvokeMethod(MethodInfo method, params object[] methodParameters)
        {
            if (method == null)
            {
                return null;
            }
            return method.Invoke(_instance, methodParameters);
        }

        public void Begin()
        {
            InvokeMethod(_begin);
        }

        public void End()
        {
            InvokeMethod(_end);
        }

        public void Cancel()
        {
            InvokeMethod(_cancel);
        }

        public void CleanUp()
        {
            InvokeMethod(_cleanup);
        }

        public void CleanupDeferSelection()
        {
            InvokeMethod(_cleanupDeferSelection);
        }

        /// <summary>
        /// The result is unboxed to bool, so this needs the Select method to have been found.
        /// </summary>
        public bool Select(object o, bool assumeInItemsCollection)
        {
            return (bool)InvokeMethod(_select, o, assumeInItemsCollection);
        }

        public bool Unselect(object o)
        {
            return (bool)InvokeMethod(_unselect, o);
        }
    }
}

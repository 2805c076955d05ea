/*
 * Turns a delegate and its arguments into a queueable task whose work runs later, on whichever
 * pump thread executes it, through DynamicInvoke. The delegate's return value becomes the task
 * result, and a null delegate yields null.
 */
using System;

namespace Evernote.Core.TaskProcessorCore
{
    public class LazyTask : Task
    {
        private readonly Delegate _del;
        private readonly object[] _parameters;
        private readonly string _taskName;

        public Delegate Delegate { get { return _del;} }
        public string TaskName { get { return _taskName; } }

        /// <summary>
        /// Parameters are left null, which DynamicInvoke accepts only when the delegate takes no
        /// arguments.
        /// </summary>
        public LazyTask(Delegate del) : this(del, null, null)
        {
        }

        public LazyTask(Delegate del, params object[] parameters) : this(del, null, parameters)
        {
        }

        public LazyTask(Delegate del, string taskName, params object[] parameters)
        {
            _del = del;
            _taskName = taskName;
            _parameters = parameters;
        }

        protected override object ExecuteInternal()
        {
            if (_del != null)
            {
                return _del.DynamicInvoke(_parameters);
            }
            return null;
        }

        /// <summary>
        /// Returns a <see cref="T:System.String" /> that represents the current <see cref="T:System.Object" />.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String" /> that represents the current <see cref="T:System.Object" />.
        /// </returns>
        public override string ToString()
        {
            string target = null;
            if (_del != null)
            {
                // For a static method Target is null and formats as empty, so a task wrapping a
                // static Save ends its text with ".Save".
                target = string.Format("{0}.{1}", _del.Target, _del.Method.Name);
            }
            return base.ToString() + " " + target;
        }
    }
}

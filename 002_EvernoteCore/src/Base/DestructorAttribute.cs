/*
 * Declares a marker attribute, allowed once per method, with no data.
 */
using System;

namespace Evernote.Core.Base
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class DestructorAttribute : Attribute
    {
        
    }
}

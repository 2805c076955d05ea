/*
 * Handler given a type and object that can set addToControllers by reference.
 */
using System;

namespace Evernote.UI.UIControllers
{
    public delegate void ControllerCreatingEventHandler(Type t, object o, ref bool addToControllers);
}

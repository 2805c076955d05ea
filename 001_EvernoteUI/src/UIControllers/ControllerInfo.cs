/*
 * Pairs a controller Type with the stage at which it is assigned, as mutable public fields.
 */
using System;

namespace Evernote.UI.UIControllers
{
    public struct ControllerInfo
    {
        public Type Controller;

        public ControllerAssignTime AssignTime;
    }
}

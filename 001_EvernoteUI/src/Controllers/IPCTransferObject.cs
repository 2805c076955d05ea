/*
 * Remoting endpoint called from another process: as a MarshalByRefObject its methods run here and
 * relay to static events that ApplicationController subscribes; with no subscriber they do
 * nothing.
 */
using System;

namespace Evernote.UI.Controllers
{
    public class IPCTransferObject : MarshalByRefObject
    {
        public static event System.Action ShouldShowForm;
        public static event System.Action<string[], string> ProcessStartParams;

        public void ShowForm()
        {
            if (ShouldShowForm!=null)
                    ShouldShowForm();
        }

        public void PassParamerters(string[] startParams, string workingDir)
        {
            if (ProcessStartParams != null)
                ProcessStartParams(startParams,workingDir);
        }
    }
}

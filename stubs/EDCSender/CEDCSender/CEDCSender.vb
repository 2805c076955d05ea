' Stand-in for the host program's sender object (CEDCSender), through which a plug-in keeps settings
' (Read/Write), asks the host to redraw (Refresh) and reports progress (OnChange with "base.scale").
' It is written in VB.NET because the plug-ins hand the progress value in through an out argument
' (OnChange(CEDCSender.GUID_EDCPBase, "base.scale", out o)): a C# method cannot read an out parameter
' before setting it, while a VB.NET <Out()> ByRef parameter receives the value the caller put there.
Imports System.Collections.Generic
Imports System.Runtime.InteropServices

Namespace EDCSender
    Public Class CEDCSender
        ''' <summary>The property set of the host's base dialog, where "base.scale" lives.</summary>
        Public Shared ReadOnly GUID_EDCPBase As Guid = New Guid("8f1c2a6e-3b5d-4e7f-9a21-6c0d4b8e2f13")

        Private ReadOnly m_values As New Dictionary(Of String, Object)()

        ''' <summary>Raised by OnChange with the key and the value the plug-in sent.</summary>
        Public Event Changed As Action(Of String, Object)
        ''' <summary>Raised by Refresh.</summary>
        Public Event Refreshed As Action

        ''' <summary>Returns 0 and the stored value when the key is known, 1 otherwise.</summary>
        Public Function Read(key As String, <Out()> ByRef value As Object, reserved As IntPtr) As UInteger
            SyncLock m_values
                If m_values.TryGetValue(key, value) Then Return 0UI
            End SyncLock
            value = Nothing
            Return 1UI
        End Function

        Public Sub Write(key As String, ByRef value As Object)
            SyncLock m_values
                m_values(key) = value
            End SyncLock
        End Sub

        Public Sub Refresh()
            RaiseEvent Refreshed()
        End Sub

        Public Sub OnChange(guid As Guid, key As String, <Out()> ByRef value As Object)
            RaiseEvent Changed(key, value)
        End Sub
    End Class
End Namespace

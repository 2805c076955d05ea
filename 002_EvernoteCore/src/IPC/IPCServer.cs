/*
 * Server side of the IPC link. The constructor builds a channel whose port name is the current
 * user name plus ":9090", and it is limited to the current Windows identity. RegisterServer must
 * then run before objects published through RegisterObject or RegisterCreatedObject can be reached
 * under that name.
 */
using System;
using System.Collections;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

namespace Evernote.Core.IPC
{
	public class IPCServer : IDisposable
	{
		public static readonly string ServerChannelName = Environment.UserName + ":9090";
		public static readonly string IPCTransferObjectLocation = "IPCTransferObjectLocation_" + Environment.UserName + ".rem";

		private IpcChannel _channel;

		public bool Disposed { get; protected set; }

		// constructor
		public IPCServer()
		{
			IDictionary properties = new Hashtable();
			properties["portName"] = ServerChannelName;
			// With exclusive use, a second server for the same user name cannot take the same
			// port.
			properties["exclusiveAddressUse"] = true;
			using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
			{
				properties["authorizedGroup"] = identity.Name;
			}

			var serverProvider = new BinaryServerFormatterSinkProvider();
			// Low limits the binary formatter to its restricted set of types it will deserialize.
			serverProvider.TypeFilterLevel = TypeFilterLevel.Low;

			_channel = new IpcChannel(properties, null, serverProvider);
		}

		//Registers the Sevrer
		public bool RegisterServer()
		{
			ChannelServices.RegisterChannel(_channel, false);
			return true;
		}

		//Registers the object
		public void RegisterObject(Type objectType, string location)
		{
			RegisterObject(objectType, location, WellKnownObjectMode.Singleton);
		}

		//Registers the object with mode
		public void RegisterObject(Type objectType, string location, WellKnownObjectMode mode)
		{
			RemotingConfiguration.RegisterWellKnownServiceType(objectType, location, mode);
		}

		//Registers the object
		public void RegisterCreatedObject(MarshalByRefObject obj, string location)
		{
			RemotingServices.Marshal(obj, location);
			_channel.GetUrlsForUri(location);
		}

		//Unregisters the server
		public void UnregisterServer()
		{
			if (_channel != null)
			{
				ChannelServices.UnregisterChannel(_channel);
                _channel = null;
			}
		}

		#region Implementing IDisposable

		public void Dispose()

		{
			// Finalization is suppressed before unregistering. If UnregisterServer throws,
			// Disposed stays false and no finalizer runs later.
			GC.SuppressFinalize(this);
			UnregisterServer();
			Disposed = true;
		}

		~IPCServer()
		{
			Dispose();
		}
		#endregion
	}
}

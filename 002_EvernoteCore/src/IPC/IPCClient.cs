using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

namespace Evernote.Core.IPC
{
	public class IPCClient : IDisposable
	{
		// private variables

		private IpcChannel _channel;

		// constructor
		public IPCClient()
		{
			_channel = new IpcChannel();
        }

		public bool RegisterChannel()
		{
			ChannelServices.RegisterChannel(_channel, false);
			return true;
		}

		//Create an object
		public T CreateObject<T>(string location) where T : new()
		{
			string urlLocation = string.Format("ipc://{0}/{1}", IPCServer.ServerChannelName, location);
			var clientSink = new WellKnownClientTypeEntry(typeof(T), urlLocation);
			RemotingConfiguration.RegisterWellKnownClientType(clientSink);

			// For a value type T the default value is non-null and is returned as is. For a
			// reference type, new T() runs after the client type registration above.
			if (default(T) != null)
				return default(T);

			return new T();
		}

		//Activates an object
		public T ActivateObject<T>(string location)
		{
			string urlLocation = string.Format("ipc://{0}/{1}", IPCServer.ServerChannelName, location);
			return (T)Activator.GetObject(typeof(T), urlLocation);
		}

		//Unregisters the channel
		public void UnregisterChannel()
		{
			// Exceptions are swallowed and the field is cleared, so repeated calls from Dispose
			// and the finalizer do nothing.
			try
			{
				if (_channel != null)
				{
					ChannelServices.UnregisterChannel(_channel);
					_channel = null;
				}
			}
			catch
			{
			}
		}


		#region Implementing IDisposable

		public void Dispose()
		{
			UnregisterChannel();
			GC.SuppressFinalize(this);
		}

		~IPCClient()
		{
			Dispose();
		}
		#endregion
	}

}

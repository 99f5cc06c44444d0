// Stand-in for the BestHTTP plugin's Socket.IO types: event kinds, packets, errors, callbacks.
namespace BestHTTP.SocketIO
{
	public enum SocketIOEventTypes { Connect, Disconnect, Event, Error }

	public class Packet
	{
		public string EventName { get; private set; }

		internal Packet(string eventName)
		{
			EventName = eventName;
		}
	}

	public class Error
	{
		readonly string message;

		internal Error(string message)
		{
			this.message = message;
		}

		public override string ToString()
		{
			return message;
		}
	}
}

namespace BestHTTP.SocketIO.Events
{
	public delegate void SocketIOCallback(Socket socket, Packet packet, params object[] args);
}

// Stand-in for the BestHTTP plugin's Socket.IO types: event kinds, packets, errors, callbacks.
namespace BestHTTP.SocketIO
{
	public enum SocketIOEventTypes { Connect, Disconnect, Error }

	public class Packet { }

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

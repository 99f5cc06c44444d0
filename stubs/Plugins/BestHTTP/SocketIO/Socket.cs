// Stand-in for the BestHTTP plugin's Socket.IO Socket (one namespace): a background worker connects,
// sends the queued emits in order and polls for events; handlers run on the engine's main thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using BestHTTP.SocketIO.Events;
using UnityEngine;

namespace BestHTTP.SocketIO
{
	public class Socket
	{
		readonly SocketManager manager;
		readonly Dictionary<string, List<SocketIOCallback>> handlers = new Dictionary<string, List<SocketIOCallback>>();
		readonly ConcurrentQueue<string> outbox = new ConcurrentQueue<string>();
		volatile bool running;
		bool closed;

		internal string Nsp { get; private set; }

		internal Socket(SocketManager manager, string nsp)
		{
			this.manager = manager;
			Nsp = nsp;
		}

		public void On(string eventName, SocketIOCallback callback)
		{
			List<SocketIOCallback> list;
			if (!handlers.TryGetValue(eventName, out list)) { handlers[eventName] = list = new List<SocketIOCallback>(); }
			list.Add(callback);
		}

		public void On(SocketIOEventTypes type, SocketIOCallback callback)
		{
			On(type.ToString().ToLowerInvariant(), callback);
		}

		public void Off()
		{
			handlers.Clear();
		}

		public void Emit(string eventName, params object[] args)
		{
			if (closed) { return; }
			outbox.Enqueue(PluginJson.Write(new Dictionary<string, object> {
				{ "sid", manager.Sid }, { "nsp", Nsp }, { "event", eventName }, { "args", args ?? new object[0] } }));
		}

		public void Disconnect()
		{
			if (closed) { return; }
			closed = true;
			running = false;
			manager.Remove(this);
			Raise("disconnect", true);
		}

		internal void Connect()
		{
			if (running || closed) { return; }
			running = true;
			EngineLoop.RunInBackground(Work);
		}

		string Ids()
		{
			return PluginJson.Write(new Dictionary<string, object> { { "sid", manager.Sid }, { "nsp", Nsp } });
		}

		void Work()
		{
			if (!Try("connect", Ids())) {
				running = false;
				return;
			}
			EngineLoop.Post(() => Raise("connect", false));
			string query = "?sid=" + Uri.EscapeDataString(manager.Sid) + "&nsp=" + Uri.EscapeDataString(Nsp);
			while (running) {
				SendQueued();
				List<object> events;
				try {
					events = (List<object>)PluginJson.Read(manager.Call("poll", query, null));
					foreach (Dictionary<string, object> ev in events) {
						var name = (string)ev["event"];
						object a;
						var args = ev.TryGetValue("args", out a) && a != null ? ((List<object>)a).ToArray() : new object[0];
						EngineLoop.Post(() => Raise(name, false, args));
					}
				} catch (Exception e) {
					if (!running) { break; }
					running = false;
					Fail("poll", e);
					EngineLoop.Post(() => Raise("disconnect", false));
					return;
				}
				if (events.Count == 0) { Thread.Sleep(50); }
			}
			SendQueued();
			Try("disconnect", Ids());
		}

		void SendQueued()
		{
			string body;
			while (outbox.TryDequeue(out body)) { Try("emit", body); }
		}

		bool Try(string action, string body)
		{
			try {
				manager.Call(action, null, body);
				return true;
			} catch (Exception e) {
				Fail(action, e);
				return false;
			}
		}

		void Fail(string action, Exception e)
		{
			var error = new Error(action + " failed: " + e.Message);
			EngineLoop.Post(() => Raise("error", false, error));
		}

		// Main thread. After Disconnect only the "disconnect" event itself still reaches handlers.
		void Raise(string eventName, bool evenIfClosed, params object[] args)
		{
			List<SocketIOCallback> list;
			if ((closed && !evenIfClosed) || !handlers.TryGetValue(eventName, out list)) { return; }
			// Handlers get a new, empty Packet in this stub, whereas BestHTTP passes the packet
			// that carried the event; the event data arrives only in args.
			var packet = new Packet();
			foreach (var cb in list.ToArray()) {
				try {
					cb(this, packet, args);
				} catch (Exception e) {
					Debug.LogError(e.ToString());
				}
			}
		}
	}
}

// Stand-in for the game's server: the duel socket (Socket.IO "/duel") as plain HTTP calls, relaying
// knock/join/leave/start/attack/finish between the players of a room.
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;

public static class SocketRelay
{
	class Client
	{
		public string uid, info;
		public Room room;
		public readonly List<JsonData> queue = new List<JsonData>();
	}

	class Room
	{
		public string param;
		public int ticks;
		public readonly List<Client> members = new List<Client>();
	}

	static readonly object Gate = new object();
	static readonly Dictionary<string, Client> Clients = new Dictionary<string, Client>();
	static readonly Dictionary<string, Room> Rooms = new Dictionary<string, Room>();
	static readonly Random Rnd = new Random();

	// Called by duelMatching: opens a room for the owner's MatchParams json, returns its key.
	public static string OpenRoom(string matchParams)
	{
		lock (Gate) {
			string key;
			do { key = Rnd.Next(100000, 1000000).ToString(); } while (Rooms.ContainsKey(key));
			Rooms[key] = new Room { param = string.IsNullOrEmpty(matchParams) ? "{}" : matchParams, ticks = Rnd.Next(3 * 60 * 60) };
			return key;
		}
	}

	// verb is connect, emit, poll or disconnect; msg holds sid, nsp and, for emit, event and args.
	public static string Handle(string verb, JsonData msg)
	{
		string key = Str(msg, "sid") + "|" + Str(msg, "nsp");
		lock (Gate) {
			Client c;
			Clients.TryGetValue(key, out c);
			switch (verb) {
			case "connect":
				Drop(c);
				Clients[key] = new Client();
				break;
			case "disconnect":
				Drop(c);
				Clients.Remove(key);
				break;
			case "emit":
				if (c == null) { Clients[key] = c = new Client(); }
				JsonData args = msg.ContainsKey("args") ? msg["args"] : null;
				var list = args != null && args.IsArray ? Enumerable.Range(0, args.Count).Select(i => args[i]).ToArray() : new JsonData[0];
				Emit(c, Str(msg, "event"), list);
				break;
			case "poll":
				var events = new JsonData();
				events.SetJsonType(JsonType.Array);
				if (c != null) {
					c.queue.ForEach(e => events.Add(e));
					c.queue.Clear();
				}
				return events.ToJson();
			}
			return "{}";
		}
	}

	static void Emit(Client c, string name, JsonData[] args)
	{
		Func<int, string> arg = i => i < args.Length && args[i] != null && args[i].IsString ? (string)args[i] : null;
		switch (name) {
		case "knock": {
				Room room = Find(arg(0));
				Client other = room == null ? null : room.members.FirstOrDefault(m => m.uid != arg(1));
				if (room == null) {
					Send(c, "knockError", "no room");
				} else if (room.members.Count(m => m.uid != arg(1)) >= 2) {
					Send(c, "knockError", "room full");
				} else {
					Send(c, "knock", Codec.Encode(room.param), other == null ? null : other.info);
				}
				break;
			}
		case "join": {
				Room room = Find(arg(0));
				if (room == null) {
					Send(c, "joinError", "no room");
					break;
				}
				Drop(c);
				room.members.RemoveAll(m => m.uid == arg(1));
				if (room.members.Count >= 2) {
					Send(c, "joinError", "room full");
					break;
				}
				c.uid = arg(1);
				c.info = arg(2);
				c.room = room;
				room.members.Add(c);
				Client other = room.members.FirstOrDefault(m => m != c);
				Broadcast(room, "join", c.uid, c.info, Codec.Encode(room.ticks.ToString()), Codec.Encode(room.param),
					other == null ? null : other.uid, other == null ? null : other.info);
				break;
			}
		default:
			// leave, start, attack, finish go to everyone in the room, the sender too.
			if (c.room != null) {
				Broadcast(c.room, name, args);
				if (name == "leave") {
					c.room.members.Remove(c);
					c.room = null;
				}
			}
			break;
		}
	}

	// Takes a client out of its room and tells the others.
	static void Drop(Client c)
	{
		if (c == null || c.room == null) {
			return;
		}
		Room room = c.room;
		c.room = null;
		room.members.Remove(c);
		Broadcast(room, "disconnected", c.uid);
	}

	static Room Find(string key)
	{
		Room room;
		return key != null && Rooms.TryGetValue(key, out room) ? room : null;
	}

	static void Broadcast(Room room, string name, params object[] args)
	{
		room.members.ForEach(m => Send(m, name, args));
	}

	static void Send(Client c, string name, params object[] args)
	{
		var list = new JsonData();
		list.SetJsonType(JsonType.Array);
		foreach (object a in args) {
			list.Add(a);
		}
		var e = new JsonData();
		e["event"] = name;
		e["args"] = list;
		c.queue.Add(e);
	}

	static string Str(JsonData msg, string name)
	{
		return msg.ContainsKey(name) && msg[name] != null ? msg[name].ToString() : null;
	}
}

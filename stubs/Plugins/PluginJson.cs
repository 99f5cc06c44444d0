// Stand-in support for the plugins' JSON (Socket.IO payloads, Noah's callback arguments): LitJson
// text turned into plain values, and values into text.
using System.Collections;
using System.Collections.Generic;
using LitJson;

internal static class PluginJson
{
	public static string Write(object value)
	{
		return JsonMapper.ToJson(value);
	}

	// Objects become Dictionary<string, object> (or Hashtable), arrays List<object> (or ArrayList),
	// then strings, numbers, booleans and null.
	public static object Read(string json, bool hashtables = false)
	{
		return Convert(JsonMapper.ToObject(json), hashtables);
	}

	static object Convert(JsonData d, bool hashtables)
	{
		if (d == null) { return null; }
		if (d.IsObject) {
			IDictionary map = hashtables ? (IDictionary)new Hashtable() : new Dictionary<string, object>();
			foreach (string key in d.Keys) { map[key] = Convert(d[key], hashtables); }
			return map;
		}
		if (d.IsArray) {
			IList list = hashtables ? (IList)new ArrayList() : new List<object>();
			for (int i = 0; i < d.Count; i++) { list.Add(Convert(d[i], hashtables)); }
			return list;
		}
		if (d.IsString) { return (string)d; }
		if (d.IsInt) { return (int)d; }
		if (d.IsLong) { return (long)d; }
		if (d.IsDouble) { return (double)d; }
		if (d.IsBoolean) { return (bool)d; }
		return null;
	}
}

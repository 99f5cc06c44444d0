using System;
using System.Text;
using LitJson;

/// <summary>
/// The encoding of prefs keys and values, request and response bodies, socket arguments and the
/// dictionary's words: UTF-8 text carried as Base64. Values go through JSON (LitJson) first.
/// </summary>
public static class Codec
{
	public static string Encode(string text)
	{
		if (text == null) { return null; }
		return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
	}

	public static string Decode(string text)
	{
		if (string.IsNullOrEmpty(text)) { return text; }
		return Encoding.UTF8.GetString(Convert.FromBase64String(text));
	}

	public static string EncodeKey(string key)
	{
		return Encode(key);
	}

	public static string EncodeValue<T>(T value)
	{
		// LitJson writes no bare value at the top, so each value stands in a one-element array.
		JsonWriter writer = new JsonWriter();
		writer.WriteArrayStart();
		JsonMapper.ToJson(value, writer);
		writer.WriteArrayEnd();
		return Encode(writer.ToString());
	}

	public static T DecodeValue<T>(string text)
	{
		if (string.IsNullOrEmpty(text)) { return default(T); }
		return JsonMapper.ToObject<T[]>(Decode(text))[0];
	}
}

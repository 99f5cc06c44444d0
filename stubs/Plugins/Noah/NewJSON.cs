// Stand-in for the JSON helper shipped with the Noah SDK: text to Hashtable / ArrayList / values,
// null when the text is not JSON.
public static class NewJSON
{
	public static object JsonDecode(string json)
	{
		try {
			return PluginJson.Read(json, true);
		} catch (System.Exception) {
			return null;
		}
	}
}

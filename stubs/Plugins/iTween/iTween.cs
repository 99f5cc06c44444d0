// Stand-in for the iTween animation plugin: the shake effects are visual only, so a shake leaves the
// object where it is; Hash builds the argument table as the plugin does.
using System.Collections;
using UnityEngine;

public static class iTween
{
	public static Hashtable Hash(params object[] args)
	{
		var table = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2) { table[args[i]] = args[i + 1]; }
		return table;
	}

	public static void ShakePosition(GameObject target, Hashtable args) { }

	public static void Pause(GameObject target) { }

	public static void Resume(GameObject target) { }
}

// Stand-in for the Bugsnag crash-reporting plugin: a report is only written to the log.
using System;
using UnityEngine;

public static class Bugsnag
{
	public static void Notify(Exception e)
	{
		Debug.Log("Bugsnag (stand-in) report: " + e);
	}
}

// Stand-in for the AppsFlyer attribution SDK: rich events are logged.
using System.Collections.Generic;
using UnityEngine;

public static class AppsFlyer
{
	public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
	{
		Debug.Log("[appsflyer] " + eventName);
	}
}

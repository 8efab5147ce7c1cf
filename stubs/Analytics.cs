// Stand-ins for the GameAnalytics SDK (GA) and the Adjust SDK (Adjust), analytics services: each call
// writes one line naming the event and its value or parameters to standard output.
using System;
using System.Collections.Generic;
using System.Linq;

public static class GA
{
	public static class API
	{
		public static class Design
		{
			public static void NewEvent(string eventName, float eventValue)
			{
				Console.WriteLine("GA " + eventName + " " + eventValue);
			}
		}
	}
}

public static class Adjust
{
	public static void trackEvent(string eventToken, Dictionary<string, string> parameters)
	{
		Console.WriteLine("Adjust " + eventToken + (parameters == null ? "" : " " + string.Join(",", parameters.Select(p => p.Key + "=" + p.Value))));
	}
}

// Stand-in for the analytics service's helper: it writes each event to the output instead of
// sending it.
using System;
using System.Collections.Generic;
using System.Linq;

public class AmplitudeHelper
{
	public static readonly AmplitudeHelper Instance = new AmplitudeHelper();

	public void LogEvent(string name, Dictionary<string, object> properties)
	{
		Console.WriteLine("analytics: " + name + " {" + string.Join(", ", properties.Select(p => p.Key + ": " + p.Value)) + "}");
	}

	public void EndSession()
	{
		Console.WriteLine("analytics: session ended");
	}
}

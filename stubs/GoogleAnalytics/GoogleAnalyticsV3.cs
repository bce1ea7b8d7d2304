// Stand-in for the Google Analytics for Unity plugin (GoogleAnalyticsV3): a hit is logged, not sent.
using UnityEngine;

public class GoogleAnalyticsV3 : MonoBehaviour
{
	public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
	{
		Debug.Log("GoogleAnalyticsV3 event: " + eventCategory + " / " + eventAction + " / " + eventLabel + " / " + value);
	}
}

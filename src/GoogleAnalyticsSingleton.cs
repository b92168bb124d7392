/*
 * Lazily creates a single instance that wraps AnalyticsService and sends screen views and events
 * as AnalyticsHit values.
 */
using UnityEngine;

/// <summary>
/// Sends the game's screen views and events to the analytics service.
/// </summary>
public class GoogleAnalyticsSingleton
{
    private static GoogleAnalyticsSingleton instance;

    public static GoogleAnalyticsSingleton Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GoogleAnalyticsSingleton();
            }
            return instance;
        }
    }

    public void LogScreen(string screenName)
    {
        // A screen view puts the screen name in the category slot and leaves action and label
        // null.
        AnalyticsService.Send(new AnalyticsHit("screenview", screenName, null, null));
    }

    public void LogEvent(string category, string action, string label)
    {
        AnalyticsService.Send(new AnalyticsHit("event", category, action, label));
    }
}

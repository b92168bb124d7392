// Stand-in for the analytics service behind GoogleAnalyticsSingleton: it keeps the hits it is
// sent, in order, instead of sending them over the network.
using System.Collections.Generic;

public class AnalyticsHit
{
    public readonly string type, category, action, label;
    public AnalyticsHit(string type, string category, string action, string label)
    {
        this.type = type; this.category = category; this.action = action; this.label = label;
    }
    public override string ToString() { return type + ": " + category + (action == null ? "" : " / " + action); }
}

public static class AnalyticsService
{
    public static readonly List<AnalyticsHit> hits = new List<AnalyticsHit>();
    public static void Send(AnalyticsHit hit) { hits.Add(hit); }
}

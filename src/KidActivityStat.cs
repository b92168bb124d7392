/*
 * Records an activity name with the UTC time it was last played. The parameterless constructor
 * serves XML deserialization, and the named one stamps the time at once.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

public class KidActivityStat
{
    [XmlAttribute("Activity")]
    public string activity = string.Empty;
    [XmlElement("LastPlayed")]
    public DateTime lastPlayed = DateTime.MinValue;

    public KidActivityStat()
    {
    }
    public KidActivityStat(string pActivity)
    {
        this.activity = pActivity;
        Played();
    }
    public void Played()
    {
        lastPlayed = DateTime.UtcNow;
    }

}

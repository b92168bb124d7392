using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// The requests a guest made while not logged in, kept in a file until they can be sent.
/// </summary>
[XmlRoot("TaskList")]
public class TaskList
{
    [XmlElement("Task")]
    public List<string> tasks = new List<string>();
}

using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// Root of the XML user file: the account's token and e-mail, its settings and its kids.
/// </summary>
[XmlRoot("UserData")]
public class UserData
{
    [XmlElement("Token")]
    public string token;
    [XmlElement("Email")]
    public string email;
    [XmlElement("Sound")]
    public bool sound = true;
    [XmlElement("InApp")]
    public bool inApp;
    [XmlElement("LaunchCount")]
    public int launchCount;
    [XmlElement("NbTimesEnteredDashboard")]
    public int nbTimesEnteredDashboard;
    [XmlElement("CurrentLanguage")]
    public string currentLanguage;
    // 0: not chosen (follows the country), 1: British, 2: American, 3: Australian.
    [XmlElement("UseBritishAccent")]
    public int useBritishAccent;

    [XmlArray("Kids")]
    [XmlArrayItem("KidData")]
    public List<KidData> kids = new List<KidData>();
    [XmlElement("CurrentKid")]
    public KidData currentKid;
    // The guest plays for the session only: it is never written to the file.
    [XmlIgnore]
    public KidData guestKid;

    public bool CurrentKidIsGuest()
    {
        return guestKid != null && currentKid == guestKid;
    }
}

using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Reads and writes the game's data files as XML.
/// </summary>
public static class FileManager
{
    public static void SerializeData<T>(T data, string path)
    {
        XmlSerializer serializer = new XmlSerializer(typeof(T));
        using (FileStream stream = new FileStream(path, FileMode.Create))
        {
            serializer.Serialize(stream, data);
        }
    }

    /// <summary>
    /// A missing file gives the default value (null for a class).
    /// </summary>
    public static T DeserializeData<T>(string path)
    {
        if (!FileExists(path))
        {
            return default(T);
        }
        XmlSerializer serializer = new XmlSerializer(typeof(T));
        using (FileStream stream = new FileStream(path, FileMode.Open))
        {
            return (T)serializer.Deserialize(stream);
        }
    }

    public static bool FileExists(string path)
    {
        return File.Exists(path);
    }

    /// <summary>
    /// True when the file exists and reads as well-formed XML.
    /// </summary>
    public static bool IsCorrectXml(string path)
    {
        if (!FileExists(path))
        {
            return false;
        }
        try
        {
            new XmlDocument().Load(path);
            return true;
        }
        catch (XmlException)
        {
            return false;
        }
    }
}

/// <summary>
/// Paths of the data files, under Application.persistentDataPath.
/// </summary>
public static class ConstantPath
{
    public static string PATH_USER_DATA
    {
        get { return Path.Combine(Application.persistentDataPath, "UserData.xml"); }
    }
    // The guest's user file set aside at log-out, attached after the next login.
    public static string PATH_USER_DATA_NOT_LOGGED_IN
    {
        get { return Path.Combine(Application.persistentDataPath, "UserDataNotLoggedIn.xml"); }
    }
    public static string PATH_REQUESTS_NOT_LOGGED_IN
    {
        get { return Path.Combine(Application.persistentDataPath, "RequestsNotLoggedIn.xml"); }
    }
}

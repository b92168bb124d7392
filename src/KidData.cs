/*
 * Holds one kid's profile, picture and progress state for XML storage, with flags that track
 * pending offline changes and their send status. Update flag changes go through FlagUpdate, which
 * won't lower a pending create or avatar update, stamps the state's lastUpdate and clears
 * flagSend. The display helpers turn the seconds counts in state into short text. ChangePicture
 * stores a new picture as base64 PNG and then saves through AccountManager.
 */
using System;
using UnityEngine;
using System.Xml.Serialization;
using System.IO;

[XmlRoot("KidData")]
public class KidData
{
    [XmlAttribute("id")]
    public string id;
    [XmlElement("Firstname")]
    public string firstname;
    [XmlElement("Picture")]
    public string pictureUrl;
    [XmlElement("PictureName")]
    public string pictureName;
    [XmlElement("Gender")]
    public string gender;
    public string pictureData;

    [XmlElement("flagUpdate")]
    private KidFlagUpdate flagUpdate;			// Says the state of the kids in offline mode
    [XmlElement("flagSend")]
    public KidFlagSend flagSend;		// Says the state of the server tell he data given.

    [XmlElement("state")]
    public KidState state = new KidState();    // This is state of the kid.

    public KidData()
    {

    }

    public KidFlagUpdate FlagUpdate
    {
        get
        {
            return flagUpdate;
        }
        set
        {
            // A pending STATE_CREATE is kept when either update value arrives; STATE_NONE or any
            // other value still replaces it.
            if (flagUpdate == KidFlagUpdate.STATE_CREATE)
            {
                if (value == KidFlagUpdate.STATE_UPDATE_WITH_AVATAR || value == KidFlagUpdate.STATE_UPDATE)
                {
                    return;
                }
            }
            // Likewise a pending avatar update is not lowered to a plain STATE_UPDATE.
            if (flagUpdate == KidFlagUpdate.STATE_UPDATE_WITH_AVATAR && value == KidFlagUpdate.STATE_UPDATE)
            {
                return;
            }
			if (value != KidFlagUpdate.STATE_NONE)
			{
				state.lastUpdate = DateTime.UtcNow;
			}
			flagUpdate = value;
            // Every accepted change resets flagSend, including a change to STATE_NONE.
            flagSend = KidFlagSend.STATE_NONE;
        }
    }

    public static bool hasValidID(KidData kid)
    {
        if (kid == null)
        {
            return false;
        }
        
        return !string.IsNullOrEmpty(kid.id);
    }

	private string DurationToString(uint duration)
	{
		// Seconds are dropped and zero parts are skipped: 3725 gives "01 h 02 min", 86400 gives "1
		// d ", and anything under 60 gives an empty string.
		TimeSpan st = new System.TimeSpan(0, 0, System.Convert.ToInt32(duration));
		string text = string.Empty;

		if (st.Days > 0)
		{
			text = text + st.Days + " d ";
		}
		if (st.Hours > 0)
		{
			text = text + st.Hours.ToString().PadLeft(2,'0') + " h ";
		}
		if (st.Minutes > 0)
		{
			text = text + st.Minutes.ToString().PadLeft(2,'0') + " min";
		}		
		return text;
	}
	
	public string GetLastSessionDateAndPlayTime()
	{
		string res = string.Empty;
		
		if (state != null)
		{
			string dura = DurationToString(state.lastSessionTime);
			if (dura.Length > 0)
			{
				dura = " (" + dura + ")";
			}
			// A date in 2010 or earlier, including the default DateTime, is shown as N/A with no
			// duration appended.
			if (state.lastSessionDate.Year > 2010)
			{
				res = string.Format("{0:MM/dd/yyyy}", state.lastSessionDate) + dura;
			}
			else
			{
				res = "N/A";
			}
		}		
		return res;
	}
	
	public string GetTotalPlayTime()
	{
		string res = string.Empty;
		
		if (state != null)
		{
			res = DurationToString(state.totalTime);
			// Under one minute of total time counts as no play time.
			if (res == string.Empty)
			{
				res = "N/A";
			}
		}		
		return res;
	}
	
	public Texture2D ChangePicture(Texture2D texture, string pathfile)
	{		
		if (texture != null)
		{
			pictureData = Convert.ToBase64String(texture.EncodeToPNG());
			pictureUrl = null;
			pictureName = Path.GetFileName(pathfile);
            if (this.FlagUpdate != KidFlagUpdate.STATE_CREATE)
            {
                this.FlagUpdate = KidFlagUpdate.STATE_UPDATE_WITH_AVATAR;
            }
			AccountManager.Instance.SaveUserData();
		}
		else
		{
			Debug.LogWarning("KidCell :: UpdatePicture called with null texture");
		}
		return texture;
	}

    public string FirstName
    {
        get {
            string fname = this.firstname;
            fname = fname.Replace("Kid", TranslationManager.Instance.Translate("kidName"));
            return fname;
        }
    }
}

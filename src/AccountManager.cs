/*
 * Keeps one shared user profile (account fields, a list of kids and a current kid) and persists it
 * as a serialized file at ConstantPath.PATH_USER_DATA. The Instance getter loads this file on
 * demand, or builds a fresh profile with one local kid when there is none. Most setters change the
 * in-memory user and then call SaveUserData, which skips the write while the guest kid is current.
 * A second file at PATH_USER_DATA_NOT_LOGGED_IN holds the profile from before login. LogOut writes
 * that file, and AttachNonLoggedInKid later reads it once and merges its current kid into the
 * logged-in kid list.
 */
using RestKit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;

public sealed class AccountManager
{
    //États
    public UserData user;
    public delegate void UserDataUpdate();
    /// <summary>
    /// Raised only by NotifyUserUpdate; it is never raised by the setters in this class.
    /// </summary>
    public event UserDataUpdate OnUserDataUpdate;
    public bool kidsUpdated = false;


    /// <summary>
    /// Volatile so the unlocked null check in Instance sees a fully built object once another
    /// thread has published it.
    /// </summary>
    private static volatile AccountManager instance;
    private static readonly object locker = new object();
    private string imageSpotUrl;

    private AccountManager()
    {

    }

    /// <summary>
    /// Double-checked lock creates the singleton once. Each read then makes sure a user exists: it
    /// loads from disk, and failing that it builds and saves a new account with one local kid.
    /// launchCount goes up and is saved only on the read that created the instance and only when a
    /// saved profile was loaded.
    /// </summary>
    public static AccountManager Instance
    {
        get
        {
            bool firstLaunch = false;
            if (instance == null)
            {
                lock (locker)
                {
                    if (instance == null)
                    {
                        instance = new AccountManager();
                        firstLaunch = true;
                    }
                }
            }

            // LoadUserData may call Instance again. That is safe here because instance is already
            // set and user is non-null in that branch.
            if(instance.user == null)
                instance.LoadUserData();

            if (instance.user == null)
            {
                instance.user = new UserData();
                instance.InitializeAccount(null, null);
                instance.CreateLocalKid();
            } else if (firstLaunch)
            {
                instance.user.launchCount += 1;
                instance.SaveUserData();
            }
            return instance;
        }
    }

    /// <summary>
    /// When kids from logged-out sessions are attached and nobody is logged in, the current profile
    /// file is copied aside so that AttachNonLoggedInKid can recover its kid after the next login.
    /// </summary>
    public void LogOut()
    {

        if(RestKit.AppSettings.attachNonLoggedInKid && !Instance.IsConnected())
        {
            // File.Copy without overwrite throws if the destination exists, so any earlier copy is
            // removed first.
            DeleteUserDataNonLoggedIn();
            System.IO.File.Copy(ConstantPath.PATH_USER_DATA, ConstantPath.PATH_USER_DATA_NOT_LOGGED_IN);
        }

        System.IO.File.Delete(ConstantPath.PATH_USER_DATA);
        // The language comes from PlayerPrefs and is applied to the new user object, so
        // InitializeAccount keeps it through Language().
        user = new UserData();
        if(PlayerPrefs.HasKey("language")) {
            Instance.SetLanguage(PlayerPrefs.GetString("language"));
        }
        InitializeAccount(null, null);

        // Reading CurrentKid has a side effect: with an empty kid list it creates and saves a
        // local kid, so the new account always has one.
        KidData currentKid = this.CurrentKid;
    }

    private void LoadGuest()
    {

    }

   

    /// <summary>
    /// Renames every kid with that exact first name and flags it for update. Nothing is saved here,
    /// so the caller must call SaveUserData to persist the change.
    /// </summary>
    public void RenameKid(string from, string to)
    {
        for(int i = 0; i < user.kids.Count; i++)
        {
            if(user.kids[i].firstname == from)
            {
                user.kids[i].firstname = to;
                user.kids[i].FlagUpdate = KidFlagUpdate.STATE_UPDATE;
            }
        }
    }

    // User data persistance
    public bool UserDataExists()
    {
        return FileManager.FileExists(ConstantPath.PATH_USER_DATA);
    }

	/// <summary>
	/// OrderBy is a stable sort, so kids with equal names keep their relative order. The list is
	/// replaced by a new one, so references taken earlier from ListKids(true) no longer see it.
	/// </summary>
	public void SortKidList()
	{
		if (user != null && user.kids != null)
		{
			user.kids = user.kids.OrderBy(item => item.FirstName).ToList();
		}
	}

    /// <summary>
    /// Deserializes the profile and then points currentKid at the entry in kids with the same first
    /// name, so later edits through either reference change one object. With duplicate names the
    /// last match wins. If nothing matches, currentKid stays as deserialized.
    /// </summary>
    public void LoadUserData()
    {
        instance.user = FileManager.DeserializeData<UserData>(ConstantPath.PATH_USER_DATA);
        if (instance.user != null)
        {
            if (instance.user.currentKid != null)
            {
                foreach (KidData kid in instance.user.kids)
                {
                    if (kid.firstname == instance.user.currentKid.firstname)
                    {
                        instance.user.currentKid = kid;
                    }
                }
            }
            LoadGuest();
            // Applies the saved sound setting to the global listener: volume 1 when sound is on, 0
            // when it is off.
            AudioListener.volume = Instance.Sound() ? 1 : 0;
        }
    }

    /// <summary>
    /// Writes nothing while the current kid is the guest, so progress made as the guest never
    /// reaches the profile file. Requires a non-null user.
    /// </summary>
    public void SaveUserData()
    {
        if (!user.CurrentKidIsGuest())
        {
            
            FileManager.SerializeData<UserData>(user, ConstantPath.PATH_USER_DATA);
        }
    }

    public static void DeleteUserData()
    {
        if (System.IO.File.Exists(ConstantPath.PATH_USER_DATA))
        {
            System.IO.File.Delete(ConstantPath.PATH_USER_DATA);
        }
    }

    public static bool IsUserDataCorrectlySaved()
    {
        return FileManager.IsCorrectXml(ConstantPath.PATH_USER_DATA);
    }

    /// <summary>
    /// Replaces the current profile file with the file saved before login and reloads it. Does
    /// nothing when that file is absent.
    /// </summary>
    public void UseNonLoggedInAccount()
    {
        if(System.IO.File.Exists(ConstantPath.PATH_USER_DATA_NOT_LOGGED_IN))
        {
            DeleteUserData();
            System.IO.File.Move(ConstantPath.PATH_USER_DATA_NOT_LOGGED_IN, ConstantPath.PATH_USER_DATA);
            
            LoadUserData();
        }
    }

    public void DeleteUserDataNonLoggedIn()
    {
        if(System.IO.File.Exists(ConstantPath.PATH_USER_DATA_NOT_LOGGED_IN))
        {
            System.IO.File.Delete(ConstantPath.PATH_USER_DATA_NOT_LOGGED_IN);
        }
    }

    /// <summary>
    /// Resets every account field to its defaults and saves. user must already be non-null. The
    /// language is read through Language(), so a currentLanguage already set on user is kept (after
    /// CleanLanguage).
    /// </summary>
    public void InitializeAccount(string email, string token)
    {
        user.token = token;
        user.email = email;
        user.sound = true;
        user.inApp = false;
        user.launchCount = 1;
        user.nbTimesEnteredDashboard = 0;
        user.currentLanguage = Language();
        List<KidData> kids = new List<KidData>();
        user.kids = kids;
        user.currentKid = null;
        LoadGuest();
        SaveUserData();
    }

    public bool forceUserUpdate = false;
    /// <summary>
    /// Applies kid data from outside the device. It is accepted when forced, when there is no
    /// current kid, or when the incoming current kid has the same first name and a later
    /// state.lastUpdate (CompareTo returns -1). The incoming currentKid is only read when the local
    /// current kid is non-null.
    /// </summary>
    public void UpdateUserData(string email, List<KidData> listKids, KidData currentKid)
    {

        if (user != null)
        {
            user.email = email;
            if (forceUserUpdate == true || user.currentKid == null || (user.currentKid.state.lastUpdate.CompareTo(currentKid.state.lastUpdate) == -1 && user.currentKid.firstname == currentKid.firstname))
            {
            // The force flag is used up only when an update is applied. If user is null it stays
            // set for the next call.
            forceUserUpdate = false;

                user.currentKid = currentKid;
                user.kids = listKids;
                SaveUserData();
            }
        }
    }

    public void CopyKidState(KidState ks, ref KidData kid)
    {
        kid.state = ks;
    }

    //  NonLoggedInKid (extended kidState)

    public KidData AttachNonLoggedInKid(string forceKidFirstName = "")
    {
        KidData notLoggedInKid = RetrieveNonLoggedInKid();
        if(notLoggedInKid != null)
        {
            string notLoggedInKidUpperCase = notLoggedInKid.firstname.Trim().ToUpper();

            // A non-empty forced name replaces the pre-login name, but only when some stored kid
            // has that name.
            if(forceKidFirstName != string.Empty)
            {
                foreach (KidData kid in user.kids)
                {
                    if(kid.firstname.Trim().ToUpper() == forceKidFirstName.Trim().ToUpper())
                    {
                        notLoggedInKidUpperCase = forceKidFirstName.Trim().ToUpper();
                    }
                }
            }

            Debug.Log("Attaching unloggedKid's firstName => " + notLoggedInKidUpperCase);

            bool found = false;

            for(int i=0; i<user.kids.Count; i++)
            {
                KidData kid = user.kids[i];
                if(kid.firstname.Trim().ToUpper() == notLoggedInKidUpperCase.Trim().ToUpper())
                {
                    found = true;
                    if(notLoggedInKid.state.IsMoreAdvancedThan(kid.state))
                    {
                        Debug.Log("UnloggedKid is more advanced than logged one => saving data");
                        kid.state = notLoggedInKid.state;
                        kid.FlagUpdate = KidFlagUpdate.STATE_UPDATE;
                        SaveUserData();
                    }
                    return kid;
                }
            }
            if(found == false)
            {
                KidData k = Instance.CreateLocalKid(notLoggedInKid.firstname, notLoggedInKid.state);
                return k;
            }
        }

        return null;
    }

    /// <summary>
    /// Reads the current kid from the pre-login file and deletes the file whenever it exists, so a
    /// second call returns null. The guest kid, recognised by GuestFirstName, is never returned.
    /// </summary>
    public KidData RetrieveNonLoggedInKid()
    {
        KidData nlik = null;

        if(System.IO.File.Exists(ConstantPath.PATH_USER_DATA_NOT_LOGGED_IN))
        {
            UserData notLoggedInUser = FileManager.DeserializeData<UserData>(ConstantPath.PATH_USER_DATA_NOT_LOGGED_IN);
            if(notLoggedInUser != null && notLoggedInUser.currentKid != null && notLoggedInUser.currentKid.firstname != GuestFirstName)
            {
                nlik = notLoggedInUser.currentKid;
            }
            DeleteUserDataNonLoggedIn();
        }

        return nlik;
    }

    public void NotifyUserUpdate()
    {
        if(OnUserDataUpdate != null)
            OnUserDataUpdate();
    }

    /// <summary>
    /// Stored in PlayerPrefs as the string from bool.ToString ("True" or "False"); bool.Parse
    /// throws if the key holds any other text. Absent key means false.
    /// </summary>
    public bool HasPurchasedCompleteVersion
    {
        get
        {
            if (PlayerPrefs.HasKey("hasPurchasedCompleteVersion"))
            {
                return bool.Parse(PlayerPrefs.GetString("hasPurchasedCompleteVersion"));
            }
            return false;
        }
        set
        {
            PlayerPrefs.SetString("hasPurchasedCompleteVersion", value.ToString());
            PlayerPrefs.Save();
        }
    }

    public bool HasSeenRateUsPopup
    {
        get
        {
            if (PlayerPrefs.HasKey("hasSeenRateUsPopup"))
            {
                return bool.Parse(PlayerPrefs.GetString("hasSeenRateUsPopup"));
            }
            return false;
        }
        set
        {
            PlayerPrefs.SetString("hasSeenRateUsPopup", value.ToString());
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Returns true and saves only when the value actually changes. Returns false when there is no
    /// user.
    /// </summary>
    public bool SetLanguage(string language)
    {
        if (user != null && user.currentLanguage != language)
        {
            user.currentLanguage = language;
            SaveUserData();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Uses the stored language, passed through CleanLanguage, when there is one. Otherwise it asks
    /// the device. Any Chinese system language variant maps to "zh". Otherwise the Java default
    /// Locale's display name, written in US English (for example "French"), is parsed as a
    /// SystemLanguage. Unparsable names become Unknown. Names not in availableLanguage give the
    /// default language's code.
    /// </summary>
    public string Language()
    {
        if(instance != null && instance.user != null && instance.user.currentLanguage != null)
        {
            return CleanLanguage(instance.user.currentLanguage);
        }
        else
        {
            SystemLanguage lang = Application.systemLanguage;
            if(lang.ToString().Contains("Chinese"))
            {
                return "zh";
            }

            AndroidJavaClass javaClass = new AndroidJavaClass("java/util/Locale");
            AndroidJavaObject javaLocal = javaClass.CallStatic<AndroidJavaObject>("getDefault");
            AndroidJavaObject javaLocalUs = javaClass.GetStatic<AndroidJavaObject>("US");
            string javaLocalRes = javaLocal.Call<string>("getDisplayLanguage", javaLocalUs);
            try
            {
                lang = (SystemLanguage)Enum.Parse(typeof(SystemLanguage), javaLocalRes);
            }
            catch
            {
                lang = SystemLanguage.Unknown;
            }
            if (AppSettings.availableLanguage.Contains(lang))
            {
                return  CleanLanguage(AppSettings.LanguageSystemToString(lang));
            }

            return AppSettings.LanguageSystemToString(AppSettings.defaultLanguage);
        }
    }

    
    [DllImport("__Internal", EntryPoint = "_getIosDeviceLanguageCode")]
    private static extern void _getIosDeviceLanguageCode(out System.IntPtr code);

    public string GetDeviceLanguageCode()
    {
        return String.Empty;
    }

    public void SetSound(bool sound)
    {
        if (user != null)
        {
            user.sound = sound;
            SaveUserData();
        }
    }

    /// <summary>
    /// Defaults to true when there is no user.
    /// </summary>
    public bool Sound()
    {
        
        if (user != null)
        {

            return user.sound;
        }
        return true;
    }

    /// <summary>
    /// A stored useBritishAccent of 0 means it is derived from the country code: "gb" gives 1, "au"
    /// gives 3 and any other code gives 2. A non-zero stored value is returned as is. The setter
    /// only stores and saves when a user exists.
    /// </summary>
    public int Accent
    {
        get
        {
            if (user != null)
            {

                if (user.useBritishAccent == 0 && iOSCountryCodeUtils.GetCountryCode().ToLower() == "gb")
                {
                    return 1;
                } else if (user.useBritishAccent == 0 && iOSCountryCodeUtils.GetCountryCode().ToLower() == "au")
                {
                    return 3;
                } else if (user.useBritishAccent == 0)
                {
                    return 2;
                }
                return user.useBritishAccent;
            }
            if (iOSCountryCodeUtils.GetCountryCode().ToLower() == "gb")
            {
                return 1;
            } else if (iOSCountryCodeUtils.GetCountryCode().ToLower() == "au")
            {
                return 3;
            }
            return 2;
        }
        set
        {
            if (user != null)
            {
                user.useBritishAccent = value;
                SaveUserData();
            }
        }
    }

    /// <summary>
    /// Looks at every kid, removed ones included, except the current one; the comparison is exact
    /// and case-sensitive.
    /// </summary>
    public bool FirstNameAlreadyExistsInOtherKid(string firstName){
		foreach(KidData kidData in AccountManager.Instance.ListKids(true))
		{
			if(kidData.Equals(AccountManager.Instance.CurrentKid) == false){
				if(kidData.firstname == firstName)
				{
					return true;
				}
			}
		}
		return false;
    }

    /// <summary>
    /// pTimeToAdd must be non-negative, because its text is parsed as a uint and parsing a negative
    /// value throws. Also stamps lastSessionDate with the local time.
    /// </summary>
    public void UpdateTimeOnCurrentKid(int pTimeToAdd)
    {
        if(user.currentKid != null && user.currentKid.state != null)
        {
            user.currentKid.state.lastSessionDate = DateTime.Now;
            user.currentKid.state.totalTime += uint.Parse(pTimeToAdd.ToString());
            SaveUserData();
        }
    }

    public int GetCountKidsNonRemoved()
    {
        int i = 0;
        foreach(KidData kid in user.kids)
        {
            if(kid.FlagUpdate != KidFlagUpdate.STATE_DELETE)
            {
                i++;
            }
        }
        return i;
    }

	/// <summary>
	/// Takes the first kid in list order that is not flagged for deletion; the CurrentKid setter
	/// saves. If every kid is deleted, the current kid stays unchanged.
	/// </summary>
	public void SetCurrentKidFirstNonDelete()
	{
		foreach (KidData kid in user.kids)
		{
			if (kid.FlagUpdate != KidFlagUpdate.STATE_DELETE)
			{
				CurrentKid = kid;
				break;
			}
		}
	}

    //currentKid
    public KidData CurrentKid
    {
        // The getter chooses a kid lazily. With no current kid it takes kids[0], and with an empty
        // list it first creates a kid. CreateLocalKid inserts at index 0, so kids[0] is then the
        // new kid.
        get
        {
            if (user != null)
            {
                if (user.currentKid == null && user.kids.Count > 0)
                {
                    user.currentKid = user.kids[0];
                }
                else if (user.currentKid == null)
                {
                    CreateLocalKid();
                    user.currentKid = user.kids[0];
                }
                return user.currentKid;
            }
            return null;
        }
        // The guest kid is assigned directly; any other kid goes through UpdateCurrent, which
        // changes nothing if no stored kid matches. Null falls back to the first kid. Saves in
        // every case where user exists.
        set
        {
            if(user != null)
            {
                if (value != null)
                {
                    if (value.Equals(Instance.user.guestKid))
                    {
                        user.currentKid = value;
                    }
                    else
                    {
                        // I look for current kid
                        UpdateCurrent(value);
                    }
                }
                else if(user.kids.Count > 0)
                {
                    user.currentKid = user.kids[0];
                }
                SaveUserData();
            }
            else
            {
                Debug.LogError("ERROR USER NULL");
            }
        }
    }

    /// <summary>
    /// Matches by valid id or by first name and puts the passed object both in currentKid and in
    /// the list slot, replacing the stored object so later edits through either stay in step.
    /// </summary>
    private void UpdateCurrent(KidData newCurrentKid)
    {
        KidData kid = null;
        for (int i = 0; i < user.kids.Count; i++)
        {
            kid = user.kids[i];

            if ((KidData.hasValidID(kid) && KidData.hasValidID(newCurrentKid) && kid.id.Equals(newCurrentKid.id)) ||
                (kid.firstname != null && newCurrentKid.firstname != null && kid.firstname.Equals(newCurrentKid.firstname)))
            {
                user.currentKid = newCurrentKid;
                user.kids[i] = newCurrentKid;
                break;
            }
        }
    }

    public void SetInApp(bool inApp_)
    {
        if(user != null)
        {
            user.inApp = inApp_;
            SaveUserData();
        }
        else Debug.LogError("AccountManager :: SetInApp :: user is null");
    }

    /// <summary>
    /// Defaults to true when there is no user.
    /// </summary>
    public bool InApp()
    {
        if(user != null)
        {
            return user.inApp;
        }
        return true;
    }

    public string GetEmailAccount()
    {
        return user != null ? user.email : null;
    }

    /// <summary>
    /// An empty token counts as no token, so IsConnected is false for both null and "".
    /// </summary>
    public string TokenAccount()
    {
        return user != null && user.token != null && user.token.Length > 0 ? user.token : null;
    }

    public bool IsConnected()
    {
        return TokenAccount() != null;
    }

    /// <summary>
    /// With includeRemoved the live user.kids list is returned, so changes to it change the
    /// profile. Otherwise a new filtered list is returned. Null when there is no user or kid list.
    /// </summary>
    public List<KidData> ListKids(bool includeRemoved = true)
    {
        List<KidData> listKids = null;
        if (user != null && user.kids != null)
        {
            if (includeRemoved)
            {
                listKids = user.kids;
            }
            else
            {
                listKids = new List<KidData>();
                foreach(KidData kid in user.kids)
                {
                    if(kid.FlagUpdate != KidFlagUpdate.STATE_DELETE)
                    {
                        listKids.Add(kid);
                    }
                }
            }
        }
        return listKids;
    }

    //ListKids accessible
    public string VerifyKidName(string kidName)
    {
        if (kidName == null) kidName = "Kid";

        string resultName = kidName;
        List<KidData> kids = ListKids();
        if (kids != null && kids.Count > 0)
        {
            int index = 1;
            List<KidData> similarElement = kids.FindAll((KidData obj) => { return obj.firstname == resultName && ((obj.FlagUpdate != KidFlagUpdate.STATE_DELETE)); });
            while (similarElement.Count > 0) {
                index++;
                resultName = kidName + " " + index;
                similarElement = kids.FindAll((KidData obj) => { return obj.firstname == resultName && ((obj.FlagUpdate != KidFlagUpdate.STATE_DELETE)); });
            }
        }
        return resultName;
    }

    /// <summary>
    /// After VerifyKidName no live kid has the name, so an exact match can only be a deleted kid.
    /// That kid is revived with an update flag and keeps its old state unless ks is given. Either
    /// way the kid is moved to index 0 and saved.
    /// </summary>
    public KidData CreateLocalKid(string kidName = null, KidState ks = null)
    {
        List<KidData> listKid;
        if (user.kids == null) listKid = new List<KidData>();
        else listKid = user.kids;

        kidName = VerifyKidName(kidName);
        KidData kidExisting = user.kids.Find((KidData obj) => { return obj.firstname.Equals(kidName); });
        KidData newKid = new KidData();

        if (kidExisting != null && kidExisting.FlagUpdate == KidFlagUpdate.STATE_DELETE)
        {
            kidExisting.FlagUpdate = KidFlagUpdate.STATE_UPDATE;
            newKid = kidExisting;
            listKid.Remove(newKid);
        }
        else
        {
            newKid.firstname = kidName;
            newKid.FlagUpdate = KidFlagUpdate.STATE_CREATE;
        }
        if (ks != null)
            newKid.state = ks;
        
        listKid.Insert(0, newKid);
        user.kids = listKid;
        SaveUserData();
        return newKid;

    }

    public void SetImageSpotURL(string imageUrl)
    {
        imageSpotUrl = imageUrl;
    }

    public string GetImageSpotURL()
    {
        return imageSpotUrl;
    }

    /// <summary>
    /// Joins the host, "/embed/catalog/", the language code, "/android-hd" and appName in that
    /// order, with no separator before appName.
    /// </summary>
    public string GetLinkSpot()
    {
        string type = "/android-hd";

        return RestKit.AppSettings.serverHost + "/embed/catalog/" + Instance.Language() + type + RestKit.AppSettings.appName;
    }

    /// <summary>
    /// The check ignores case, but the input is returned with its original casing: "FR" returns
    /// "FR" and "de" returns "en".
    /// </summary>
    public string CleanLanguage(string lang)
    {
        List<string> availableLanguage = new List<string>() { "fr", "en", "zh", "es" };
        if (availableLanguage.Contains(lang.ToLower()))
        {
            return lang;
        }
        // set default language 
        return "en";
    }

    /// <summary>
    /// currentKid is marked separately because it may be an object outside the list, such as the
    /// guest kid.
    /// </summary>
    public void SetAllKidsSent()
    {
        foreach(KidData kid in user.kids)
        {
            kid.flagSend = KidFlagSend.STATE_SEND;
        }
        if (user.currentKid != null)
        {
            user.currentKid.flagSend = KidFlagSend.STATE_SEND;
        }
        SaveUserData();
    }

    /// <summary>
    /// First name that marks the guest kid; RetrieveNonLoggedInKid skips a kid with this name.
    /// </summary>
    private string GuestFirstName = "Madison";
}

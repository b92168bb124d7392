/*
 * Lazily created singleton that loads a tab-separated translation table from the Translations
 * resource, tracks the current language and notifies observers when it changes. The private
 * constructor takes the language from PlayerPrefs or, on first run, from AccountManager, then
 * loads the table and selects that language without raising the event. Translate scans the rows
 * for an id and falls back to the first language column when the current one is missing or empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class TranslationManager
{
    private static TranslationManager _instance;

    private string[] tabLanguages;

    /// <summary>
    /// One table row: the id from the first column, then the remaining columns in the same order as
    /// tabLanguages.
    /// </summary>
    private class TraductionItem
    {
        public string textId;
        public string[] tabTraductions;
    }

    private List<TraductionItem> lstTranslationItems;

    #region Public

    public delegate void StatusUpdateLanguageChanged();

    public event StatusUpdateLanguageChanged OnLanguageChanged;

    public void AddLanguageChangedObserver(StatusUpdateLanguageChanged methode)
    {
        OnLanguageChanged += methode;
    }
    public void RemoveLanguageChangedObserver(StatusUpdateLanguageChanged methode)
    {
        OnLanguageChanged -= methode;
    }

    public void Load()
    {
        TextAsset binData = Resources.Load("Translations") as TextAsset;
        string txt = binData.text;

        string[] mLines = txt.Split('\n');

        int nLine = 0;

        lstTranslationItems = new List<TraductionItem>();

        for (int i = 0; i < mLines.Length; ++i)
        {
            if (nLine == 2)
            {
                List<string> tmp1 = new List<string>();
                // The header's first column sits above the ids, so it is dropped to make
                // tabLanguages index i match translation column i.
                tabLanguages = mLines[2].Split('\t');
                for (int i2 = 1; i2 < tabLanguages.Length; i2++)
                {
                    tmp1.Add(tabLanguages[i2]);
                }
                tabLanguages = tmp1.ToArray();
            }

            if (nLine > 2)
            {
                string[] tabColumn = mLines[nLine].Split('\t');

                TraductionItem oTmpTrad = new TraductionItem();

                oTmpTrad.textId = tabColumn[0];

                List<string> tmpL1 = new List<string>();
                for (int i3 = 1; i3 < tabColumn.Length; i3++)
                {
                    tmpL1.Add(tabColumn[i3]);
                }
                oTmpTrad.tabTraductions = tmpL1.ToArray();

                lstTranslationItems.Add(oTmpTrad);
            }


            nLine++;
        }
    }

    public string Translate(string pTextId)
    {

        // Linear scan, so when ids are duplicated the first usable row wins.
        foreach (TraductionItem oTmpTrad in lstTranslationItems)
        {
            if (oTmpTrad.textId == pTextId)
            {
                if (oTmpTrad.tabTraductions.Length > currentLangIndex)
                {
                    if (oTmpTrad.tabTraductions[currentLangIndex] != string.Empty)
                		return oTmpTrad.tabTraductions[currentLangIndex];
                } 

                // With languages en, fr, es, the row "hello\tHello\t\tHola" and fr selected, the
                // fr cell is empty, so "Hello" is returned.
                if (oTmpTrad.tabTraductions.Length >= 1)
                    return oTmpTrad.tabTraductions[0];
            }
        }

        // Returned when no row with this id has any translation column.
        return "[Translation not found]";
    }

    private string currentLangCode;
    private int currentLangIndex;

    public void SetLanguage(string pLanguageCode, bool pTriggerListeners = true)
    {
        currentLangCode = pLanguageCode;

        int i = 0;
        // An unknown code leaves currentLangIndex at its previous value (0 before any match),
        // while currentLangCode still takes the new code.
        foreach (string LangCode in tabLanguages)
        {
            if (pLanguageCode == LangCode)
            {
                currentLangIndex = i;
                break;
            }
            i++;
        }

        // Saved so the constructor restores it on the next launch.
        PlayerPrefs.SetString("language", currentLangCode);
        PlayerPrefs.Save();

        if (OnLanguageChanged != null && pTriggerListeners)
            OnLanguageChanged();
    }

    public void SetLanguage(int pLanguageIndex, bool pTriggerListeners = true)
    {
        // Unlike the code overload, this one does not write PlayerPrefs, and the index must lie
        // within tabLanguages.
        currentLangCode = tabLanguages[pLanguageIndex];
        currentLangIndex = pLanguageIndex;

        if(OnLanguageChanged != null && pTriggerListeners)
            OnLanguageChanged();
    }

    public string GetLanguageCode()
    {
        return currentLangCode;
    }

    public int GetLanguageIndex()
    {
        return currentLangIndex;
    }

	#endregion

	#region Singleton

    public static TranslationManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new TranslationManager();
            }
            return _instance;
        }
    }

    private TranslationManager()
    {
        string sIsoLangCode = string.Empty;
        if (PlayerPrefs.HasKey("language"))
        {
            sIsoLangCode = PlayerPrefs.GetString("language");
        }
        else
        {
            sIsoLangCode = AccountManager.Instance.Language();
            PlayerPrefs.SetString("language", sIsoLangCode);
            PlayerPrefs.Save();
        }

        Load();
        // Passing false means no observers are notified during construction.
        SetLanguage(sIsoLangCode, false);
    }

	#endregion

}

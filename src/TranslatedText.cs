/*
 * Keeps a UI Text label showing the string for textId in the current language, and swaps the font
 * and size for some language codes. Awake records the label's starting font and size, translates
 * once and subscribes to language changes. Each change retranslates the label and refreshes its
 * font, and OnDestroy unsubscribes.
 */
using UnityEngine;
using UnityEngine.UI;

public class TranslatedText : MonoBehaviour {

    public string textId;
    public bool toUpper;

    private Text text;
    /// <summary>
    /// Finds the Text component on first access and caches it.
    /// </summary>
    public Text LblText {
        get {
            if( text == null )
                text = gameObject.GetComponent<Text>();
            return text;
        }
    }

    public bool reduceSize = true;

    private Font defaultFont;

    private int originalTextSize;
    private int reducedTextSize;

    void Awake()
    {
        defaultFont = LblText.font;

        originalTextSize = LblText.fontSize;
        // 80% of the authored size, truncated, so 30 becomes 24.
        reducedTextSize = (int)(LblText.fontSize * 0.8f);

        if (textId != string.Empty)
        {
            Translate();
        }

        TranslationManager.Instance.AddLanguageChangedObserver(Translate);
        RefreshFontToUse();
    }

    public void Translate()
    {
        RefreshFontToUse();
        if (textId != string.Empty)
        {
            string sText = TranslationManager.Instance.Translate(textId);
            // Turns the two-character sequence backslash-n from the table into a real line break.
            sText = sText.Replace("\\n", System.Environment.NewLine);
            if (toUpper) { sText = sText.ToUpper(); }
            LblText.text = sText;
        }
    }

    void OnDestroy()
    {
        TranslationManager.Instance.RemoveLanguageChangedObserver(Translate);
    }

    public void RefreshFontToUse()
    {
        // Listed codes switch to the built-in Arial. Any other code restores the size and font
        // recorded in Awake, unless the current font's name contains jaapokki, in which case the
        // label is left as it is.
        if (TranslationManager.Instance.GetLanguageCode() == "ja" || TranslationManager.Instance.GetLanguageCode() == "ko"
            || TranslationManager.Instance.GetLanguageCode() == "zh" || TranslationManager.Instance.GetLanguageCode() == "ru"
            || TranslationManager.Instance.GetLanguageCode() == "gr" || TranslationManager.Instance.GetLanguageCode() == "th"
            || TranslationManager.Instance.GetLanguageCode() == "vn")
        {
            Font arial = (Font)Resources.GetBuiltinResource(typeof(Font), "Arial.ttf");
            // Only ja and zh with reduceSize set get the smaller size with best fit off. Other
            // listed codes keep the original size with best fit on.
            if ((TranslationManager.Instance.GetLanguageCode() == "ja" || TranslationManager.Instance.GetLanguageCode() == "zh") && reduceSize)
            {
                LblText.fontSize = reducedTextSize;
                LblText.resizeTextForBestFit = false;
            }
            else
            {
                LblText.fontSize = originalTextSize;
                LblText.resizeTextForBestFit = true;
            }
            LblText.font = arial;
        }
        else if (!LblText.font.name.ToLower().Contains("jaapokki"))
        {
            text.fontSize = originalTextSize;
            text.resizeTextForBestFit = true;
            LblText.font = defaultFont;
        }
    }

    public void ClearText()
    {
        LblText.text = string.Empty;
    }

}

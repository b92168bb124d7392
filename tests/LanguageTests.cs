/*
 * Puts a label and a logo under translation components while the language is French, then switches
 * to Chinese and to English. Each time it checks that the label's text, font and size and the
 * logo's sprite follow the current language.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Translated texts and images follow the language.
public class LanguageTests
{
    [Fact]
    public void TranslatedTextAndImageShowTheCurrentLanguageAndFollowASwitch()
    {
        TestEnv.Fresh();
        AccountManager.Instance.SetLanguage("fr");
        Font gameFont = new Font { name = "BusFont" };
        // Images are looked up as the path plus the language code. The French logo's size is taken
        // from its 300 by 100 rect.
        Resources.Register("Logos/titlefr", new Sprite { rect = new Rect(0, 0, 300, 100) });
        Resources.Register("Logos/titlezh", new Sprite { rect = new Rect(0, 0, 200, 200) });
        Resources.Register("Logos/titleen", new Sprite());
        Text label = null;
        Image logo = null;
        EngineLoop.BuildScene(() =>
        {
            label = new GameObject("KidLabel").AddComponent<Text>();
            label.font = gameFont;
            label.fontSize = 30;
            label.gameObject.AddComponent<TranslatedText>().textId = "kidName";
            logo = new GameObject("Logo").AddComponent<Image>();
            logo.gameObject.AddComponent<TranslatedImage>().path = "Logos/title";
        });
        EngineLoop.Run(0.1f);
        Assert.Equal("Enfant", label.text);
        Assert.Equal("titlefr", logo.sprite.name);
        Assert.Equal(new Vector2(300, 100), logo.rectTransform.sizeDelta);

        // The settings switch the account's language and the table's.
        AccountManager.Instance.SetLanguage("zh");
        // The account and the translation table are both switched, as the settings do.
        TranslationManager.Instance.SetLanguage("zh");
        EngineLoop.Frame();
        Assert.Equal("孩子", label.text);
        // Chinese replaces the game font with Arial at size 24.
        Assert.Equal("Arial", label.font.name);
        Assert.Equal(24, label.fontSize);
        Assert.Equal("titlezh", logo.sprite.name);

        AccountManager.Instance.SetLanguage("en");
        TranslationManager.Instance.SetLanguage("en");
        // No frame runs before these asserts, so switching to English updates the label during the
        // call itself, restoring the original font and size 30.
        Assert.Equal("Kid", label.text);
        Assert.Same(gameFont, label.font);
        Assert.Equal(30, label.fontSize);
        Assert.Equal("titleen", logo.sprite.name);
        Assert.Empty(Debug.exceptions);
    }
}

/*
 * Checks translation lookups against a small registered table and the shipped one, on a fresh
 * environment for each case.
 */
using UnityEngine;
using Xunit;

// The rules of the translation table: the language's cell, else the first language's, else a marker.
public class TranslationRulesTests
{
    [Theory]
    [InlineData("fr", "hello", "Bonjour")]
    [InlineData("es", "hello", "Hello")]
    [InlineData("zh", "short", "Short")]
    [InlineData("zh", "hello", "Ni hao")]
    [InlineData("de", "hello", "Bonjour")]
    [InlineData("en", "nope", "[Translation not found]")]
    public void TranslateFallsBackToTheFirstLanguage(string language, string id, string expected)
    {
        TestEnv.Fresh();
        // Two header lines come before the id row; the es cell for hello is empty, and the short
        // row has no cells after en.
        Resources.Register("Translations", new TextAsset("title\nnames\nid\ten\tfr\tes\tzh\nhello\tHello\tBonjour\t\tNi hao\nshort\tShort\n"));
        // Setting fr first shows that an unknown code like de keeps the fr column while still
        // being saved.
        TranslationManager.Instance.SetLanguage("fr");
        TranslationManager.Instance.SetLanguage(language);
        Assert.Equal(expected, TranslationManager.Instance.Translate(id));
        Assert.Equal(language, PlayerPrefs.GetString("language"));
    }

    [Theory]
    [InlineData("en", "Kid")]
    [InlineData("fr", "Enfant")]
    [InlineData("es", "Niño")]
    [InlineData("zh", "孩子")]
    public void TheTableTranslatesKidNamesInEveryLanguage(string language, string expected)
    {
        TestEnv.Fresh();
        TranslationManager.Instance.SetLanguage(language);
        // A new local kid's first name is the translated word followed by " 2".
        Assert.Equal(expected + " 2", AccountManager.Instance.CreateLocalKid().FirstName);
    }
}

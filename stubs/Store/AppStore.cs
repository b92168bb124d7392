// Stand-in for the platform app store behind FullVersionIAP (in-app purchases). It answers
// unpaid: a purchase fails and a restore finds nothing, unless a test's own call makes it sell
// (SetSellingForTests). Its catalogue holds the products with their localised prices. As a store
// does, it answers a purchase or restore later: at the start of the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class AppStore
{
    static readonly Dictionary<string, string> catalogue = new Dictionary<string, string> { { "fullversion", "3,99 €" } };
    static readonly HashSet<string> owned = new HashSet<string>();
    static readonly List<Action> answers = new List<Action>();
    static bool selling;

    public static bool connected = true;

    /// <summary>Only a test calls this: the store then completes purchases.</summary>
    public static void SetSellingForTests(bool sells) { selling = sells; }

    public static void ResetForTests() { selling = false; connected = true; owned.Clear(); answers.Clear(); }

    public static string LocalisedPrice(string productId)
    {
        return connected && catalogue.TryGetValue(productId, out string price) ? price : "";
    }

    public static void Purchase(string productId, Action<bool> done)
    {
        answers.Add(() =>
        {
            bool ok = connected && selling && catalogue.ContainsKey(productId);
            if (ok) owned.Add(productId);
            done(ok);
        });
    }

    public static void Restore(string productId, Action<bool> done)
    {
        answers.Add(() => done(connected && owned.Contains(productId)));
    }

    internal static void Answer()
    {
        List<Action> due = new List<Action>(answers);
        answers.Clear();
        foreach (Action answer in due)
        {
            try { answer(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}

namespace UnityEngine
{
    public static partial class EngineLoop
    {
        static partial void StoreAnswers() { AppStore.Answer(); }
    }
}

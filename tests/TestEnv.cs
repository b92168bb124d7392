using System;
using System.IO;
using System.Reflection;
using UnityEngine;

/// <summary>Each test's fresh start: an empty engine, its own data folder, no game singletons.</summary>
static class TestEnv
{
    public static void Fresh()
    {
        EngineLoop.Reset();
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "busgame-test", Guid.NewGuid().ToString("N"));
        Restart();
        Clear(typeof(ClassroomAvatarSave), "instance");
        AppStore.ResetForTests();
        AnalyticsService.hits.Clear();
    }

    /// <summary>A restart of the game: the singletons are built again from the files.</summary>
    public static void Restart()
    {
        Clear(typeof(AccountManager), "instance");
        Clear(typeof(TranslationManager), "_instance");
    }

    static void Clear(Type type, string field)
    {
        type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }
}

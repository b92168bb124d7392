/*
 * Follows one account through a first launch, a restart, a guest logout and a parent login. It
 * checks that kids, time, sound, language and accent survive TestEnv.Restart through the user
 * file, and that the guest's kid joins the logged-in account.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The account and its kids, kept in the XML user file.
public class AccountTests
{
    [Fact]
    public void FirstLaunchCreatesOneKid_ChangesSurviveRestart_GuestKidAttachedAfterLogin()
    {
        TestEnv.Fresh();
        AccountManager account = AccountManager.Instance;
        // A first launch writes the user file at once and holds only the default kid, not
        // connected.
        Assert.True(AccountManager.IsUserDataCorrectlySaved());
        Assert.Equal(new[] { "Kid" }, account.ListKids().Select(k => k.firstname));
        Assert.False(account.IsConnected());

        account.CurrentKid = account.CreateLocalKid("Lea");
        account.UpdateTimeOnCurrentKid(600);
        account.SetSound(false);
        account.SetLanguage("es");
        TranslationManager.Instance.SetLanguage("es");
        account.Accent = 3;

        TestEnv.Restart();
        account = AccountManager.Instance;
        // A launchCount of 2 shows the restart counted as a second launch.
        Assert.Equal(2, account.user.launchCount);
        Assert.Equal(new[] { "Lea", "Kid" }, account.ListKids().Select(k => k.firstname));
        // The restored CurrentKid is the same object as the newest kid in the list.
        Assert.Same(account.ListKids()[0], account.CurrentKid);
        Assert.Equal(600u, account.CurrentKid.state.totalTime);
        Assert.False(account.Sound());
        // With sound off, AudioListener.volume is 0 again after the restart.
        Assert.Equal(0f, AudioListener.volume);
        Assert.Equal("es", account.Language());
        Assert.Equal(3, account.Accent);

        // The guest logs out: the data is set aside, the chosen language stays; a parent logs in and the guest's kid joins the account.
        account.LogOut();
        Assert.Equal("es", account.Language());
        Assert.True(File.Exists(ConstantPath.PATH_USER_DATA_NOT_LOGGED_IN));
        account.InitializeAccount("parent@example.com", "token-1");
        // Attaching the guest kid marks it STATE_CREATE and removes the file set aside at logout.
        KidData attached = account.AttachNonLoggedInKid();
        Assert.Equal("Lea", attached.firstname);
        Assert.Equal(KidFlagUpdate.STATE_CREATE, attached.FlagUpdate);
        Assert.False(File.Exists(ConstantPath.PATH_USER_DATA_NOT_LOGGED_IN));

        // After this restart the login and the attached kid, with its time of 600, both persist.
        TestEnv.Restart();
        account = AccountManager.Instance;
        Assert.True(account.IsConnected());
        Assert.Equal("Lea", account.CurrentKid.firstname);
        Assert.Equal(600u, account.CurrentKid.state.totalTime);
    }
}

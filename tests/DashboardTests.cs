/*
 * One long test walks the dashboard scene from practice menu to licence email, first unconnected
 * and then connected to an `AccountServer`. `SetProgress` writes the current kid's counters before
 * each opening. `Saved` rereads the user file to prove that state reached disk. `Connect` must
 * come after `TestEnv.Fresh` because it sets the token on the fresh account.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The parents' dashboard, the kid's progression and licence, the account server.
public class DashboardTests
{
    /// <summary>
    /// Registers one account under the token "tok", points requests at the server and logs in. The
    /// caller owns the server and disposes it.
    /// </summary>
    static AccountServer Connect()
    {
        var server = new AccountServer();
        server.AddAccount("tok", "parent@example.com");
        RequestManager.serverUrl = server.url;
        AccountManager.Instance.user.token = "tok";   // the log-in screen's part
        return server;
    }

    static void SetProgress(int panel, int trafic, int clean, int rightPath)
    {
        KidState state = AccountManager.Instance.CurrentKid.state;
        state.currentKidPanelProgression = panel;
        state.currentKidTraficLightsProgression = trafic;
        state.currentKidCleanBus = clean;
        state.currentKidRightPath = rightPath;
    }

    /// <summary>
    /// Reads the user file from disk rather than memory, so an assertion on it shows the value was
    /// persisted.
    /// </summary>
    static UserData Saved() { return FileManager.DeserializeData<UserData>(ConstantPath.PATH_USER_DATA); }

    [Fact]
    public void TheDashboardOpensPastTheEquationShowsTheKidAndSendsTheLicence()
    {
        TestEnv.Fresh();
        SetProgress(4, 10, 0, 5);
        var s = DashboardScene.Build();
        EngineLoop.Frame();

        // The practice menu, opened from the game, opens once; Back closes it.
        s.dashboard.OpenPracticeMenu();
        // A second open while the menu is already opening must be ignored; the single analytics
        // hit checks this.
        s.dashboard.OpenPracticeMenu();
        EngineLoop.Run(1.1f);
        Assert.True(s.Shown(s.practice));
        Assert.Single(AnalyticsService.hits, h => h.category == "PracticeMenu");
        s.Press("Back");
        EngineLoop.Run(0.6f);
        Assert.False(s.practice.gameObject.activeSelf);
        Assert.Equal("Kid", s.widgetName.text);

        s.Press("Parents");
        Assert.Matches(@"^\d x \d = \?$", s.gate.questionText.text);
        // The song stops as soon as the right product is typed, before the panel finishes sliding
        // in.
        s.Answer();
        Assert.False(s.song.isPlaying);
        EngineLoop.Run(1.1f);
        Assert.True(s.Shown(s.main));
        // The create-account tip shows because there is no token yet.
        Assert.True(s.main.createAccountTip.activeSelf);
        Assert.Equal(1, Saved().nbTimesEnteredDashboard);
        Assert.Equal("Kid", s.user.currentKidName.text);
        string licence = s.user.currentKidDriverLicenseNumber.text;
        // The licence number has the form of three groups of three digits.
        Assert.Matches(@"^\d{3} \d{3} \d{3}$", licence);
        Assert.Equal(licence, Saved().currentKid.state.CurrentKidLicenseNumber);
        // 4 panel steps × 62 = 248 wide, with the height of 64.
        Assert.Equal(new Vector2(248, 64), s.user.currentKidPanelProgressionBar.rectTransform.sizeDelta);
        // 4+10+0+5 = 19 out of 35.
        Assert.Equal("19 / 35", s.user.currentKidOverallProgression.text);
        // The email button stays disabled while unconnected.
        Assert.False(s.user.emailButton.GetComponent<UnityEngine.UI.Image>().enabled);
        s.Press("Back");
        EngineLoop.Run(0.6f);
        Assert.False(s.main.gameObject.activeSelf);
        Assert.True(s.song.isPlaying);

        // Connected, with every activity done: the second visit passes the licence once.
        using AccountServer server = Connect();
        SetProgress(10, 10, 10, 5);
        s.Press("Parents");
        s.Answer();
        EngineLoop.Run(1.1f);
        // With every activity at its maximum, this visit shows the rate-us popup and records that
        // it was seen.
        Assert.True(s.main.rateUsPopup.activeSelf);
        Assert.True(AccountManager.Instance.HasSeenRateUsPopup);
        Assert.True(s.user.emailButton.GetComponent<UnityEngine.UI.Image>().enabled);
        Assert.True(s.user.GetComponent<Animator>().GetBool("LicensePassed"));
        Assert.True(Saved().currentKid.state.hasPassedLicense);
        Assert.True((bool)server.Kid("tok", "Kid")["state"]["hasPassedLicense"]);
        // Passing the licence keeps the number generated on the first visit.
        Assert.Equal(licence, AccountManager.Instance.CurrentKid.state.CurrentKidLicenseNumber);

        s.Press("MainMenu/UserPanel/Email");
        var request = server.LicenceRequests().Single();
        // The request carries the kid's name, the same licence number, the total of 35 and the
        // account's email.
        Assert.Equal(("Kid", licence, 35, "parent@example.com"), ((string)request["kidName"], (string)request["driverLicenseNumber"], (int)request["overallProgression"], (string)request["email"]));
        s.Press("Back");
        EngineLoop.Run(0.6f);
        Assert.True(s.song.isPlaying);
        Assert.Empty(Debug.exceptions);
    }
}

/*
 * Tests for the dashboard's rules, each starting from `TestEnv.Fresh()` so that the
 * `AccountManager.Instance` singleton, the saved user file and `RequestManager.serverUrl` do not
 * carry over between tests. Most tests build a `DashboardScene` and drive it through button
 * presses. The sync and token tests point `RequestManager` at an in-process `AccountServer` and
 * compare the recorded request log. The replacement test calls `AccountManager.UpdateUserData`
 * directly. Requests are logged as "VERB /path" strings, and the tests slice that log with `Skip`
 * to check only the requests that the latest chain sent.
 */
using System.Collections.Generic;
using System.Linq;
using RestKit;
using UnityEngine;
using Xunit;

// The rules the dashboard rests on: the gate, the bar widths, the kid wrap-around, the sync.
public class DashboardRulesTests
{
    /// <summary>
    /// An offset of 1 or -10 types a product that is off by that much. A null offset presses
    /// Validate with nothing typed.
    /// </summary>
    [Theory]
    [InlineData(1)]
    [InlineData(-10)]
    [InlineData(null)]
    public void AWrongAnswerClosesTheGateAndTheDashboardStaysClosed(int? offset)
    {
        TestEnv.Fresh();
        var s = DashboardScene.Build();
        s.Press("Parents");
        if (offset == null) s.Press("Equation/Validate");
        else s.Answer(offset.Value);
        // Advances 1.1 seconds of engine time so any timed closing has played out before the
        // active flags are read.
        EngineLoop.Run(1.1f);
        Assert.False(s.gate.gameObject.activeSelf);
        Assert.False(s.main.gameObject.activeSelf);
        // The entry counter staying at zero shows that a refused answer does not count as entering
        // the dashboard.
        Assert.Equal(0, AccountManager.Instance.user.nbTimesEnteredDashboard);

        // The next opening asks again, and only the right product opens.
        s.Press("Parents");
        // The question reads "a x b = ?", so the first token is the first factor; after a wrong
        // answer the test expects it to be at least 4.
        Assert.True(int.Parse(s.gate.questionText.text.Split(' ')[0]) >= 4);
        // With no offset, `Answer` types the exact product, so this opening succeeds and the
        // counter becomes 1.
        s.Answer();
        Assert.Equal(1, AccountManager.Instance.user.nbTimesEnteredDashboard);
    }

    /// <summary>
    /// Bars grow by 62 per step on the 10-step activities, 125 per step on the 5-step right path
    /// and 17 per point overall; a zero count shows at 64. For example, in the second row the panel
    /// gives 4 × 62 = 248 and the overall gives (4+10+0+5) × 17 = 19 × 17 = 323.
    /// </summary>
    [Theory]
    [InlineData(0, 0, 0, 0, 64, 64, 64, 64, 64)]
    [InlineData(4, 10, 0, 5, 248, 620, 64, 625, 323)]
    [InlineData(10, 10, 10, 5, 620, 620, 620, 625, 595)]
    public void EachBarIsItsStepTimesTheProgression(int panel, int trafic, int clean, int right, int wPanel, int wTrafic, int wClean, int wRight, int wOverall)
    {
        TestEnv.Fresh();
        KidState state = AccountManager.Instance.CurrentKid.state;
        (state.currentKidPanelProgression, state.currentKidTraficLightsProgression, state.currentKidCleanBus, state.currentKidRightPath) = (panel, trafic, clean, right);
        var s = DashboardScene.Build();
        // Sets the main menu directly, without going through the equation gate.
        s.dashboard.SetCurrentMenu(s.main);
        KidProgression p = s.user;
        var widths = new[] { p.currentKidPanelProgressionBar, p.currentKidTraficLightProgessionBar, p.currentKidCleanProgressionBar, p.currentKidRightPathProgressionBar, p.currentKidOverallProgressionBar };
        Assert.Equal(new[] { wPanel, wTrafic, wClean, wRight, wOverall }, widths.Select(b => (int)b.rectTransform.sizeDelta.x));
        // Only the width varies; every bar keeps a height of 64.
        Assert.All(widths, b => Assert.Equal(64, b.rectTransform.sizeDelta.y));
        // Three activities count out of 10 and the right path out of 5, so the total is out of
        // 10+10+10+5 = 35.
        Assert.Equal(new[] { panel + " / 10", trafic + " / 10", clean + " / 10", right + " / 5", (panel + trafic + clean + right) + " / 35" },
            new[] { p.currentKidPanelProgression, p.currentKidTraficLightProgession, p.currentKidCleanProgression, p.currentKidRightPathProgression, p.currentKidOverallProgression }.Select(t => t.text));
    }

    /// <summary>
    /// The kid list runs newest first (Cid, Bob, Ann, then the starting kid "Kid"), and Bob is
    /// flagged for deletion, so the arrows must skip him.
    /// </summary>
    [Fact]
    public void NextAndPreviousKidWrapAroundTheKidsNotDeleted()
    {
        TestEnv.Fresh();
        AccountManager account = AccountManager.Instance;
        account.CreateLocalKid("Ann");
        account.CreateLocalKid("Bob").FlagUpdate = KidFlagUpdate.STATE_DELETE;
        account.CreateLocalKid("Cid");
        // Starts on the last kid in the list, "Kid", so the first Next has to wrap around to the
        // front.
        account.CurrentKid = account.ListKids().Last();
        account.user.token = "tok";   // connected: the arrows show
        var s = DashboardScene.Build();
        s.dashboard.SetCurrentMenu(s.main);
        var names = new List<string> { s.user.currentKidName.text };
        foreach (string arrow in new[] { "Next", "Next", "Next", "Previous", "Previous" })
        {
            s.Press("MainMenu/UserPanel/" + arrow);
            names.Add(s.user.currentKidName.text);
        }
        // Next goes Kid → Cid → Ann (Bob skipped) → Kid. Previous then goes Kid → Ann → Cid, again
        // skipping Bob.
        Assert.Equal(new[] { "Kid", "Cid", "Ann", "Kid", "Ann", "Cid" }, names);
        // The saved file ends on Cid, the last kid reached, so switching kids is written to disk.
        Assert.Equal("Cid", FileManager.DeserializeData<UserData>(ConstantPath.PATH_USER_DATA).currentKid.firstname);
    }

    [Fact]
    public void TheSyncSendsOnlyTheKidsThatChangedAndMarksThemSent()
    {
        TestEnv.Fresh();
        AccountManager account = AccountManager.Instance;
        account.CreateLocalKid("Ann");
        account.CreateLocalKid("Bob");
        using var server = new AccountServer();
        server.AddAccount("tok", "parent@example.com");
        RequestManager.serverUrl = server.url;
        account.user.token = "tok";
        // With the force flag set, the fetched server kids replace the local list, as the
        // replacement test below shows.
        account.forceUserUpdate = true;
        RequestManager.Instance.RequestChain(null, RequestChainType.ChainAndFetch);
        // One POST for each local kid ("Kid", Ann, Bob), then one fetch.
        Assert.Equal(new[] { "POST /kids", "POST /kids", "POST /kids", "GET /kids" }, server.Requests());
        Assert.Equal(new[] { "Bob", "Ann", "Kid" }, server.KidNames("tok"));
        // The local list now holds the server's kids in the server's order.
        Assert.Equal(new[] { "Bob", "Ann", "Kid" }, account.ListKids().Select(k => k.firstname));   // the server's kids

        KidData ann = account.ListKids().Single(k => k.firstname == "Ann");
        KidData bob = account.ListKids().Single(k => k.firstname == "Bob");
        ann.state.totalTime = 50;
        ann.FlagUpdate = KidFlagUpdate.STATE_UPDATE;
        // Ann is marked for update and Bob for deletion; "Kid" is left unflagged, so no request
        // should be sent for it.
        bob.FlagUpdate = KidFlagUpdate.STATE_DELETE;
        bool called = false;
        RequestManager.Instance.RequestChain(() => called = true, RequestChainType.ChainAndFetch);
        Assert.True(called);
        // `Skip(4)` drops the first chain's requests. The delete and the put follow list order
        // (Bob before Ann), and the fetch comes last.
        Assert.Equal(new[] { "DELETE /kids/" + bob.id, "PUT /kids/" + ann.id, "GET /kids" }, server.Requests().Skip(4));
        Assert.Equal((KidFlagUpdate.STATE_NONE, KidFlagSend.STATE_SEND), (ann.FlagUpdate, ann.flagSend));
        // After a successful chain, every kid, including the fetched ones, is reset to no pending
        // update and marked as sent.
        Assert.All(account.ListKids(), k => Assert.Equal((KidFlagUpdate.STATE_NONE, KidFlagSend.STATE_SEND), (k.FlagUpdate, k.flagSend)));
        Assert.Equal(new[] { "Ann", "Kid" }, server.KidNames("tok"));
        Assert.Equal(50, (int)server.Kid("tok", "Ann")["state"]["totalTime"]);
        Assert.Equal("parent@example.com", account.user.email);

        // Nothing changed: only the fetch.
        RequestManager.Instance.RequestChain(null, RequestChainType.ChainAndFetch);
        // `Skip(7)` skips the 4 + 3 earlier requests; with no flags set, the chain only fetches.
        Assert.Equal(new[] { "GET /kids" }, server.Requests().Skip(7));
    }

    /// <summary>
    /// The rows cover four cases: forced with a local kid one day newer is replaced; unforced with
    /// the local kid one day older and the same name is replaced; unforced with the local kid newer
    /// is kept; an older local kid with a different server name is kept.
    /// </summary>
    [Theory]
    [InlineData(true, 1, "Kid", true)]
    [InlineData(false, -1, "Kid", true)]
    [InlineData(false, 1, "Kid", false)]
    [InlineData(false, -1, "Ann", false)]
    public void ServerKidsReplaceTheLocalOnesWhenForcedOrNewerForTheSameKid(bool forced, int localAgeDays, string serverName, bool replaced)
    {
        TestEnv.Fresh();
        AccountManager account = AccountManager.Instance;
        // A positive day count puts the local update in the future and a negative one in the past.
        account.CurrentKid.state.lastUpdate = System.DateTime.UtcNow.AddDays(localAgeDays);
        account.forceUserUpdate = forced;
        var serverKid = new KidData { firstname = serverName };
        var serverKids = new List<KidData> { serverKid };
        account.UpdateUserData("parent@example.com", serverKids, serverKid);
        // Replacement is checked by reference, so `ListKids` must return the very list passed in
        // and the current kid must be the server's object.
        Assert.Equal(replaced, account.ListKids() == serverKids && account.CurrentKid == serverKid);
        // Whenever the server kids replace the local ones, the force flag must be cleared.
        Assert.False(account.forceUserUpdate && replaced);
    }

    [Theory]
    [InlineData("tok", true)]
    [InlineData("stale", false)]
    public void AnUnknownTokenIsRefusedAsUnauthorised(string token, bool known)
    {
        TestEnv.Fresh();
        using var server = new AccountServer();
        server.AddAccount("tok", "parent@example.com");
        RequestManager.serverUrl = server.url;
        AccountManager.Instance.user.token = token;
        // The licence payload carries the full progression: 10, 10, 10, 5 and the total of 35.
        string json = EncodeJSON.CreateParam_DriverLicense(token, "parent@example.com", "Kid", "123 456 789", 10, 10, 10, 5, 35, "en");
        ResponseRequest answer = null;
        RequestManager.Instance.RequestDriversLicense(json, r => answer = r);
        Assert.Equal((known, RequestTask.DriverLicense), (answer.SuccessRequest(), answer.TypeTask()));
        // The server records a licence request only when the token is known.
        Assert.Equal(known ? 1 : 0, server.LicenceRequests().Count);
        if (known) Assert.Contains("parent@example.com", answer.Response());
        else Assert.Equal("401 Unauthorized", Assert.Throws<RestKit.UnauthorizedAccessException>(() => CheckErrorResponse.CheckUnauthorizedException(answer.Error())).Message());
        // A bare `KidProgression` must accept the answer, success or refusal, without throwing.
        new GameObject().AddComponent<KidProgression>().RequestCompleted(answer);   // handled, no throw

        // A refused sync stops at the first kid, which stays flagged, and fetches nothing.
        KidData kid = AccountManager.Instance.CurrentKid;
        RequestManager.Instance.RequestChain(null, RequestChainType.ChainAndFetch);
        Assert.Equal(known ? KidFlagSend.STATE_SEND : KidFlagSend.STATE_NONE, kid.flagSend);
        // The request log holds refused requests too. With the stale token the chain stops after
        // the first kid's POST and never fetches, so the kid stays unsent.
        Assert.Equal(known ? new[] { "POST /license", "POST /kids", "GET /kids" } : new[] { "POST /license", "POST /kids" }, server.Requests());
    }
}

/*
 * Pins down account rules with xUnit tests that each start from TestEnv.Fresh(). They cover how a
 * new FlagUpdate merges with a pending one and resets flagSend and lastUpdate, and how
 * VerifyKidName numbers a name held by a kid not deleted. They also check that CreateLocalKid
 * reuses a deleted kid of the same name, and how CleanLanguage and the device culture settle the
 * language.
 */
using System.Globalization;
using System.Linq;
using Xunit;

// The rules the account rests on: kid flags, kid names, reviving a deleted kid, language codes.
public class AccountRulesTests
{
    /// <summary>
    /// Rows are from, to, expected: a pending CREATE absorbs UPDATE and UPDATE_WITH_AVATAR but
    /// gives way to DELETE, UPDATE_WITH_AVATAR absorbs a plain UPDATE, and DELETE accepts NONE.
    /// </summary>
    [Theory]
    [InlineData(KidFlagUpdate.STATE_NONE, KidFlagUpdate.STATE_UPDATE, KidFlagUpdate.STATE_UPDATE)]
    [InlineData(KidFlagUpdate.STATE_CREATE, KidFlagUpdate.STATE_UPDATE, KidFlagUpdate.STATE_CREATE)]
    [InlineData(KidFlagUpdate.STATE_CREATE, KidFlagUpdate.STATE_UPDATE_WITH_AVATAR, KidFlagUpdate.STATE_CREATE)]
    [InlineData(KidFlagUpdate.STATE_CREATE, KidFlagUpdate.STATE_DELETE, KidFlagUpdate.STATE_DELETE)]
    [InlineData(KidFlagUpdate.STATE_UPDATE_WITH_AVATAR, KidFlagUpdate.STATE_UPDATE, KidFlagUpdate.STATE_UPDATE_WITH_AVATAR)]
    [InlineData(KidFlagUpdate.STATE_UPDATE, KidFlagUpdate.STATE_UPDATE_WITH_AVATAR, KidFlagUpdate.STATE_UPDATE_WITH_AVATAR)]
    [InlineData(KidFlagUpdate.STATE_DELETE, KidFlagUpdate.STATE_NONE, KidFlagUpdate.STATE_NONE)]
    public void FlagUpdateNeverDowngradesAPendingCreateOrAvatar(KidFlagUpdate from, KidFlagUpdate to, KidFlagUpdate expected)
    {
        TestEnv.Fresh();
        // flagSend starts at STATE_SEND so the test can see whether the setter resets it.
        KidData kid = new KidData { FlagUpdate = from, flagSend = KidFlagSend.STATE_SEND };
        kid.state.lastUpdate = System.DateTime.MinValue;
        kid.FlagUpdate = to;
        // Accepted means the requested state won; CREATE then UPDATE leaves CREATE, so flagSend
        // must stay STATE_SEND.
        bool accepted = expected == to;
        Assert.Equal(expected, kid.FlagUpdate);
        // An accepted change must be sent again; a stamped one is newer than the server's.
        Assert.Equal(accepted ? KidFlagSend.STATE_NONE : KidFlagSend.STATE_SEND, kid.flagSend);
        // NONE is accepted yet leaves lastUpdate unstamped, as in the DELETE to NONE row.
        Assert.Equal(accepted && to != KidFlagUpdate.STATE_NONE, kid.state.lastUpdate > System.DateTime.MinValue);
    }

    [Theory]
    [InlineData("Kid", "Kid 3")]
    [InlineData(null, "Kid 3")]
    [InlineData("Tom", "Tom")]
    [InlineData("Ann", "Ann")]
    public void VerifyKidNameNumbersNamesTakenByKidsNotDeleted(string name, string expected)
    {
        TestEnv.Fresh();
        AccountManager account = AccountManager.Instance;
        // Fresh already holds a kid named Kid, so this one is stored as Kid 2; the list runs
        // newest first.
        account.CreateLocalKid("Kid");
        account.CreateLocalKid("Tom").FlagUpdate = KidFlagUpdate.STATE_DELETE;
        Assert.Equal(new[] { "Tom", "Kid 2", "Kid" }, account.ListKids().Select(k => k.firstname));
        // Kid and Kid 2 make the next free number 3, and null also comes back as Kid 3; Tom is
        // free because its holder is deleted, and Ann is unused.
        Assert.Equal(expected, account.VerifyKidName(name));
    }

    [Fact]
    public void CreateLocalKidRevivesADeletedKidOfTheSameName()
    {
        TestEnv.Fresh();
        AccountManager account = AccountManager.Instance;
        KidData tom = account.CreateLocalKid("Tom");
        tom.FlagUpdate = KidFlagUpdate.STATE_DELETE;
        account.CreateLocalKid("Zoe");
        // The deleted Tom is not counted: the default Kid and Zoe make 2.
        Assert.Equal(2, account.GetCountKidsNonRemoved());

        KidState saved = new KidState { totalTime = 120 };
        // The same object comes back as STATE_UPDATE, holding the very state instance passed; the
        // list order is unchanged, so reviving does not move Tom.
        KidData revived = account.CreateLocalKid("Tom", saved);
        Assert.Same(tom, revived);
        Assert.Equal(KidFlagUpdate.STATE_UPDATE, revived.FlagUpdate);
        Assert.Same(saved, revived.state);
        Assert.Equal(new[] { "Tom", "Zoe", "Kid" }, account.ListKids().Select(k => k.firstname));
        Assert.Equal(3, account.GetCountKidsNonRemoved());
    }

    [Theory]
    [InlineData("fr", "fr")]
    [InlineData("zh", "zh")]
    [InlineData("ES", "ES")]
    [InlineData("de", "en")]
    [InlineData("", "en")]
    public void CleanLanguageKeepsTheFourCodesAndFallsBackToEnglish(string code, string expected)
    {
        TestEnv.Fresh();
        Assert.Equal(expected, AccountManager.Instance.CleanLanguage(code));
    }

    [Theory]
    [InlineData("fr-FR", "fr")]
    [InlineData("es-MX", "es")]
    [InlineData("zh-CN", "zh")]
    [InlineData("de-DE", "en")]
    public void LanguageWithNoChoiceFollowsTheDevice(string culture, string expected)
    {
        // The UI culture is shared state, so it is restored in finally even when an assertion
        // fails.
        CultureInfo before = CultureInfo.CurrentUICulture;
        CultureInfo.CurrentUICulture = new CultureInfo(culture);
        try
        {
            // Fresh runs after the culture switch so the new account, with no language chosen,
            // takes the device's: fr-FR gives fr and de-DE falls back to en.
            TestEnv.Fresh();
            Assert.Equal(expected, AccountManager.Instance.user.currentLanguage);
        }
        finally
        {
            CultureInfo.CurrentUICulture = before;
        }
    }
}

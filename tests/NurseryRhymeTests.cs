using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Job 12: the nursery rhyme ("WheelsOnTheBus") and Head and Shoulders.
public class NurseryRhymeTests
{
    const float Dt = NurseryScene.Dt;

    static NurseryScene Load(bool spectator, string language = "en", bool headNShoulders = false)
    {
        TestEnv.Fresh();
        AccountManager.Instance.SetLanguage(language);
        ClassroomAvatarSave.Instance.isSpectatorMode = spectator;
        Time.fixedDeltaTime = Dt;   // nothing here needs finer physics steps
        NurseryScene scene = null;
        string name = headNShoulders ? "HeadNShoulders" : "WheelsOnTheBus";
        SceneManager.Register(name, () => scene = headNShoulders ? NurseryScene.HeadNShoulders() : NurseryScene.Wheels());
        SceneManager.LoadScene(name);
        return scene;
    }

    [Fact]
    public void InteractiveSongLightsTheLyricsTakesEachVersesTapsAndEndsWithTheFlagSaved()
    {
        NurseryScene s = Load(spectator: false);
        EngineLoop.Run(0.3f, Dt);
        Assert.Equal("Tap the wheels", s.text.text);
        Assert.Equal(new[] { true, false, false }, s.Lit());
        EngineLoop.Run(0.2f, Dt);
        Assert.Equal(new[] { true, true, false }, s.Lit());

        for (int verse = 0; verse < 6; verse++)
        {
            foreach (Collider2D target in s.taps[verse]) s.Tap(target);
            if (verse == 0)
            {
                EngineLoop.Run(1.5f, Dt);
                Assert.All(s.stars.starParent.GetComponentsInChildren<Image>(), star => Assert.Equal("on", star.sprite.name));
            }
            if (verse == 4)
            {
                EngineLoop.Run(2f, Dt);   // the last hen gone, the scenery moves again
                Assert.Equal(1f, Mover.SpeedMultiplier);
            }
            s.RunUntil(() => s.Verse == verse + 1 || Object.FindObjectOfType<UIEndGame>() != null, 30f);
            if (verse == 2) Assert.All(s.stop.kids, kid => Assert.Same(s.stop.slotDoor, kid.transform.parent));
        }
        Assert.All(s.wipers.blotSlots, slot => Assert.True(slot.GetComponentInChildren<SpriteRenderer>(true).color.a < 0.05f));
        Assert.All(s.horn.hens, hen => Assert.Equal(s.horn.henMovePositions[2].position, hen.transform.position));
        Assert.All(s.stop.kids, kid => Assert.Same(s.stop.kidsContainer, kid.transform.parent));

        EngineLoop.Run(1f, Dt);
        UIEndGame end = Object.FindObjectOfType<UIEndGame>();
        Assert.Equal(2, end.coinsToGain);
        Assert.False(s.stars.gameObject.activeSelf);
        TestEnv.Restart();
        Assert.True(AccountManager.Instance.CurrentKid.state.hasAlreadyPlayedWheelsOnTheBus);
        Assert.Equal(2, AccountManager.Instance.CurrentKid.state.currentKidCurrency);
        Assert.Empty(Debug.exceptions);
    }
}

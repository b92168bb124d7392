/*
 * Loads the WheelsOnTheBus or Head and Shoulders scene through a registered builder, then steps
 * EngineLoop in Dt frames and taps colliders through NurseryScene. The tests check the lyrics text
 * and highlighting, the two lyrics audio sources, the stars, verse progress and the saved account
 * state. Timings follow the 3 s placeholder clips. Part two starts at 3 s, the action at 3.5 s and
 * the outro at 6 s, which lets each test assert a state at a chosen elapsed time.
 */
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The nursery rhyme ("WheelsOnTheBus") and Head and Shoulders.
public class NurseryRhymeTests
{
    const float Dt = NurseryScene.Dt;

    /// <summary>
    /// Everything the builder should see, such as language, spectator flag and physics step, is set
    /// before LoadScene runs it.
    /// </summary>
    static NurseryScene Load(bool spectator, string language = "en", bool headNShoulders = false)
    {
        TestEnv.Fresh();
        AccountManager.Instance.SetLanguage(language);
        ClassroomAvatarSave.Instance.isSpectatorMode = spectator;   // as the main menu sets it
        Time.fixedDeltaTime = Dt;   // nothing here needs finer physics steps
        NurseryScene scene = null;
        string name = headNShoulders ? "HeadNShoulders" : "WheelsOnTheBus";
        // The builder stores the scene it makes in the captured local, which Load then returns.
        SceneManager.Register(name, () => scene = headNShoulders ? NurseryScene.HeadNShoulders() : NurseryScene.Wheels());
        SceneManager.LoadScene(name);
        return scene;
    }

    [Fact]
    public void InteractiveSongLightsTheLyricsTakesEachVersesTapsAndEndsWithTheFlagSaved()
    {
        NurseryScene s = Load(spectator: false);
        // At 0.3 s the first word of the first line is lit; by 0.5 s the second word is lit too.
        EngineLoop.Run(0.3f, Dt);
        Assert.Equal("Tap the wheels", s.text.text);
        Assert.Equal(new[] { true, false, false }, s.Lit());
        EngineLoop.Run(0.2f, Dt);
        Assert.Equal(new[] { true, true, false }, s.Lit());
        // The tree and hull are tapped outside any verse's list, so they must react without
        // counting toward a verse.
        s.Tap(s.tree);
        Assert.Equal("OneShotAudio_leaves", SoundManager.Instance.LastOneShotAudioGameObject.name);
        s.Tap(s.hull);
        Assert.True(s.hull.GetComponent<NurseryRhymes.BusHull>().hornBip.activeSelf);

        // For each verse, the test taps every target, lets the action play, and then waits for the
        // next verse. After verse 5 there is no next verse, so it waits for the end screen
        // instead.
        for (int verse = 0; verse < 6; verse++)
        {
            foreach (Collider2D target in s.taps[verse]) s.Tap(target);
            EngineLoop.Run(2f, Dt);
            if (verse == 0) Assert.All(s.stars.starParent.GetComponentsInChildren<Image>(), star => Assert.Equal("on", star.sprite.name));
            if (verse == 1) Assert.NotEqual(0f, s.steeringWheel.localEulerAngles.z);
            if (verse == 4) Assert.Equal(1f, Mover.SpeedMultiplier);   // the last hen gone, the scenery moves on
            s.RunUntil(() => s.Verse == verse + 1 || Object.FindObjectOfType<UIEndGame>() != null, 30f);
            // Once verse 3 has begun, every kid has moved under the door slot.
            if (verse == 2) Assert.All(s.stop.kids, kid => Assert.Same(s.stop.slotDoor, kid.transform.parent));
        }
        Assert.All(s.wipers.blotSlots, slot => Assert.True(slot.GetComponentInChildren<SpriteRenderer>(true).color.a < 0.05f));
        Assert.All(s.horn.hens, hen => Assert.Equal(s.horn.henMovePositions[2].position, hen.transform.position));
        Assert.All(s.stop.kids, kid => Assert.Same(s.stop.kidsContainer, kid.transform.parent));

        EngineLoop.Run(1f, Dt);
        Assert.Equal(2, Object.FindObjectOfType<UIEndGame>().coinsToGain);
        Assert.False(s.stars.gameObject.activeSelf);
        // The save is reloaded, so the flag and the two coins must have been written to the
        // account.
        TestEnv.Restart();
        Assert.True(AccountManager.Instance.CurrentKid.state.hasAlreadyPlayedWheelsOnTheBus);
        Assert.Equal(2, AccountManager.Instance.CurrentKid.state.currentKidCurrency);
        Assert.Empty(Debug.exceptions);
    }

    [Theory]
    [InlineData("en", "Tap the wheels", "Wheels spin fast")]
    [InlineData("fr", "Touche les roues", "Les roues tournent")]
    [InlineData("es", "Toca las ruedas", "Las ruedas giran")]
    [InlineData("zh", "点点轮子", "轮子转转")]
    public void TimeStampsParseAndTheLinesFollowTheClips(string language, string firstLine, string partTwoLine)
    {
        NurseryScene s = Load(spectator: true, language);
        EngineLoop.Frame(Dt);
        Assert.Equal(30, s.lyrics.lyricsTotalDuration.Count);
        Assert.Equal(firstLine, s.text.text);
        // Part one plays c0 on the first source; part two plays c1 on the second source.
        Assert.Equal(language + "0", s.manager.lyricsAudioSourceOne.clip.name);
        EngineLoop.Run(0.25f, Dt);
        Assert.Equal(new[] { true, false }, s.Lit().Take(2));

        // At about 3.3 s, past the 3 s clip, part two and its first line have started.
        EngineLoop.Run(3f, Dt);   // part two: its clip and its first line
        Assert.True(s.manager.lyricsAudioSourceTwo.isPlaying);
        Assert.Equal(language + "1", s.manager.lyricsAudioSourceTwo.clip.name);
        Assert.Equal(partTwoLine, s.text.text);
        Assert.Equal(new[] { true, false }, s.Lit().Take(2));
        EngineLoop.Run(0.2f, Dt);
        Assert.Equal(new[] { true, true }, s.Lit().Take(2));
        Assert.Empty(Debug.exceptions);
    }

    [Fact]
    public void TimeStampsParseOnADeviceWritingDecimalCommas()
    {
        CultureInfo before = CultureInfo.CurrentCulture;
        // German writes decimals with a comma, so the timestamps must parse the same whatever the
        // current culture.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            NurseryScene s = Load(spectator: true);
            EngineLoop.Frame(Dt);
            Assert.Equal(1.2f, s.lyrics.lyricsTotalDuration[0], 3);   // 0.2 + 0.4 + 0.6
            Assert.Empty(Debug.exceptions);
        }
        finally
        {
            // The previous culture is restored even if an assertion throws, so later tests run
            // under the original culture.
            CultureInfo.CurrentCulture = before;
        }
    }

    [Fact]
    public void StarsInFlightNeverPassTheLastSlotAndATurnedOffStarIsTheNextToLight()
    {
        NurseryScene s = Load(spectator: false);
        EngineLoop.Run(0.3f, Dt);   // verse 0's two stars
        Image[] slots = s.stars.starParent.GetComponentsInChildren<Image>();
        // The test lights one star, waits, then turns it off again.
        s.stars.TurnOnStar(Vector3.zero);
        EngineLoop.Run(1f, Dt);
        s.stars.TurnOffStar();
        for (int i = 0; i < 3; i++) s.stars.TurnOnStar(Vector3.zero);   // the third finds both slots with a star on its way
        EngineLoop.Run(1f, Dt);
        // The null-conditional makes a slot with no sprite fail on a null name rather than throw.
        Assert.All(slots, star => Assert.Equal("on", star.sprite?.name));
        Assert.Empty(Debug.exceptions);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void SpectatorRunsTheVerseByItselfInteractiveWaitsForTapsWithATutorial(bool spectator)
    {
        NurseryScene s = Load(spectator);
        // At 3.6 s the 3.5 s action event has passed. Spectator mode has played part two and moved
        // the bus, while interactive mode is looping and waiting with the wheels enabled.
        EngineLoop.Run(3.6f, Dt);
        Assert.Equal(!spectator, s.stars.gameObject.activeSelf);
        Assert.Equal(spectator, s.languageButton.transform.parent.gameObject.activeSelf);
        Assert.Equal(!spectator, s.manager.GetComponent<AudioSource>().isPlaying);   // the loop
        Assert.Equal(spectator, s.manager.lyricsAudioSourceTwo.isPlaying);           // part two
        Assert.All(s.taps[0], wheel => Assert.Equal(!spectator, wheel.enabled));
        Assert.Equal(spectator, s.bus.transform.position.x < 0f);                    // the verse's action
        Assert.Equal(spectator ? 1f : 0f, s.text.alpha);

        EngineLoop.Run(6f, Dt);   // five idle seconds of loop, then the hand's 1.5 s move
        // At about 9.6 s spectator mode has passed the 6 s outro and reached verse 1, while
        // interactive mode is still in verse 0.
        Assert.Equal(spectator ? 1 : 0, s.Verse);
        Vector3 wheel = s.taps[0][0].transform.position;
        // The hand rests 0.7 units below the first wheel.
        Assert.Equal(!spectator, Vector3.Distance(s.hand.transform.position, wheel + new Vector3(0, -0.7f, 0)) < 0.01f);
        Assert.Equal(!spectator, s.hand.GetComponent<Animator>().GetBool("Tap"));
        Assert.Equal(!spectator, s.taps[0][0].transform.GetChild(0).gameObject.activeSelf);
        Assert.Empty(Debug.exceptions);
    }

    /// <summary>
    /// One press moves from en to fr. Three presses move through fr and es to zh, which uses the
    /// zhpy lyrics and the pinyin font.
    /// </summary>
    [Theory]
    [InlineData(1, "fr", "fr", "normal", "Les roues tournent")]
    [InlineData(3, "zh", "zhpy", "pinyin", "lún zi zhuàn zhuàn")]
    public void LanguageButtonChangesTheLyricsAtTheNextClip(int presses, string language, string file, string font, string partTwoLine)
    {
        NurseryScene s = Load(spectator: true);
        EngineLoop.Run(1.1f, Dt);
        for (int i = 0; i < presses; i++) s.languageButton.Press();
        Assert.Equal(language, s.manager.languagesButton.sprite.name);
        // The next clip switches at once, but the line shown stays in English until that clip
        // starts.
        Assert.Equal(language + "1", s.manager.lyricsAudioSourceTwo.clip.name);
        EngineLoop.Frame(Dt);
        Assert.Equal("The bus rolls", s.text.text);

        // About 3.35 s have passed in all, so part two is playing in the new language.
        EngineLoop.Run(2.2f, Dt);
        Assert.Equal(file, s.lyrics.currentLanguage);
        Assert.Equal(partTwoLine, s.text.text);
        Assert.Equal(font, s.text.font.name);
        Assert.True(s.manager.lyricsAudioSourceTwo.isPlaying);
        Assert.Empty(Debug.exceptions);
    }

    [Fact]
    public void HeadAndShouldersRoomsReactToTheSceneStartAndEnd()
    {
        NurseryScene s = Load(spectator: true, headNShoulders: true);
        EngineLoop.Run(0.1f, Dt);
        Assert.True(s.lightCam.activeSelf);
        Assert.False(s.scannerCam.activeSelf || s.lightRoom.lightHalo.activeSelf);
        EngineLoop.Run(5f, Dt);   // the kid walks in, greets the nurse, the light comes on
        Assert.Equal(s.lightRoom.kidTargetPos.position, s.lightRoom.kidTransform.position);
        Assert.True(s.lightRoom.lightHalo.activeSelf);
        Assert.Equal(-1f, s.lightRoom.nurseTransform.localScale.x);

        s.RunUntil(() => s.Verse == 1, 10f);
        Assert.Equal(0, s.lightRoom.kidAnimator.GetInteger("HeadNShoulders/Step"));
        // This plays the state behaviour by hand, as the kid's next move state would, and checks
        // that it writes the Step parameter.
        var step = ScriptableObject.CreateInstance<SetValue>();   // on the kid's next move state
        step.paramaterName = "HeadNShoulders/Step";
        step.paramaterValue = 1;
        step.OnStateEnter(s.lightRoom.kidAnimator, default(AnimatorStateInfo), 0);
        Assert.Equal(1, s.lightRoom.kidAnimator.GetInteger("HeadNShoulders/Step"));

        s.RunUntil(() => s.Verse == 2, 10f);
        Assert.False(s.lightCam.activeSelf);
        Assert.True(s.scannerCam.activeSelf);
        Spine.Skeleton bones = s.scanner.skeletonSkeletonAnimator.skeleton;
        Assert.Contains(bones.skin.name, s.scanner.skeletonSkins);
        // After a frame, the slot's red channel reads 1 again, while the eyes slot keeps alpha 0.
        bones.FindSlot("SkeletonArmL").R = 0f;
        EngineLoop.Frame(Dt);
        Assert.Equal(1f, bones.FindSlot("SkeletonArmL").R);
        Assert.Equal(0f, bones.FindSlot("SkeletonEyes").A);

        s.RunUntil(() => s.Verse == 3, 10f);
        EngineLoop.Run(7.8f, Dt);   // the kid turns the scanner off and the skeleton fades
        Assert.Equal(s.scanner.kidTargetPos.position, s.scanner.kidGO.transform.position);
        Assert.Equal(0f, bones.A);
        Assert.True(s.scanner.scannerAnimator.GetBool("TurnOff"));
        s.RunUntil(() => Object.FindObjectOfType<UIEndGame>() != null, 5f);
        Assert.False(s.lightCam.activeSelf || s.scannerCam.activeSelf);
        EngineLoop.Frame(Dt);
        // Finishing Head and Shoulders must leave the WheelsOnTheBus played flag unset.
        Assert.False(AccountManager.Instance.CurrentKid.state.hasAlreadyPlayedWheelsOnTheBus);
        Assert.Empty(Debug.exceptions);
    }
}

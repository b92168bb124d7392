using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The full-version purchase popup: price, slides, age gate, buy and restore through the store.
public class PurchaseTests
{
    static readonly int grownUp = DateTime.Now.Year - 30;

    static GameObject OpenPopup(MainMenuScene scene)
    {
        scene.menu.unlockButton.GetComponent<Button>().Press();
        return GameObject.Find("InAppPopup(Clone)");
    }

    static void Press(GameObject popup, string button)
    {
        popup.transform.Find(button).GetComponent<Button>().Press();
    }

    static bool Unlocked(MainMenuScene scene)
    {
        return !scene.menu.lockedCalterel.activeSelf && !scene.menu.unlockButton.activeSelf && scene.ButtonNamed("Custom").interactable;
    }

    [Fact]
    public void PopupShowsThePriceAndSlides_UnpaidStoreRefuses_SellingStoreUnlocksAfterTheGate_RestoreAfterAReset()
    {
        TestEnv.Fresh();
        MainMenuScene scene = MainMenuScene.Load();
        GameObject popup = OpenPopup(scene);
        var iap = popup.GetComponent<IapManager>();
        EngineLoop.Frame();
        Assert.Equal("3,99 €", iap.priceText.text);
        Assert.True(popup.GetComponent<Animator>().GetBool("Open"));
        Assert.Same(popup.transform.GetChild(4).gameObject, FullVersionIAP.Instance.canvasRestoreFailed);
        EngineLoop.Run(21.5f, 0.1f);   // the first automatic slide comes after 20 s
        Assert.Equal("illustration1", iap.illustationSlider.illustrationOne.GetComponent<Image>().sprite.name);
        Assert.Equal(Color.white, iap.illustationSlider.illustrationsDots[0].color);

        // Without a connection buying shows the message; once connected, retry hides it and buying
        // opens the gate, which a child's answer closes without asking the store.
        GameObject gate = popup.transform.Find("AgeGate").gameObject;
        AppStore.connected = false;
        Press(popup, "Buy");
        Assert.True(iap.badConnectionMessage.activeSelf);
        Assert.False(gate.activeSelf);
        AppStore.connected = true;
        Press(popup, "BadConnection/Retry");
        Assert.False(iap.badConnectionMessage.activeSelf);
        Press(popup, "Buy");
        Assert.True(gate.activeSelf);
        PurchasePopup.AnswerGate(popup, DateTime.Now.Year - 6);
        Assert.False(gate.activeSelf);
        Assert.False(popup.GetComponent<Animator>().GetBool("Close"));

        // A grown-up's answer asks the store, which does not sell here: all stays locked.
        Press(popup, "Buy");
        PurchasePopup.AnswerGate(popup, grownUp);
        Assert.True(popup.GetComponent<Animator>().GetBool("Close"));
        EngineLoop.Frame();   // the store answers on the next frame
        Assert.True(iap.badConnectionMessage.activeSelf);
        EngineLoop.Run(1.5f);
        Assert.False(Unlocked(scene));
        Assert.Equal("", PlayerPrefs.GetString("IAP"));

        // A store made to sell: the hash is stored, the popup closes, the buttons unlock after the animation.
        AppStore.SetSellingForTests(true);
        Press(popup, "Buy");
        PurchasePopup.AnswerGate(popup, grownUp);
        EngineLoop.Frame();
        Assert.Equal(FullVersionIAP.ComputeIAPHash(), PlayerPrefs.GetString("IAP"));
        Assert.False(iap.animator.GetBool("IsOpen"));
        Assert.True(scene.menu.buttonsAnimator.GetBool("Unlock"));
        Assert.False(Unlocked(scene));
        EngineLoop.Run(1.1f);
        Assert.True(Unlocked(scene));
        Assert.Empty(Debug.exceptions);

        // The A key erases the preferences: the next visit is locked until the purchase is restored.
        Input.PressKey(KeyCode.A);
        EngineLoop.Frame();
        Assert.Equal("", PlayerPrefs.GetString("IAP"));
        scene = MainMenuScene.Load();
        Assert.False(Unlocked(scene));
        scene.ButtonNamed("Restore").Press();
        EngineLoop.Frame();
        Assert.Equal(FullVersionIAP.ComputeIAPHash(), PlayerPrefs.GetString("IAP"));
        EngineLoop.Run(1.1f);
        Assert.True(Unlocked(scene));
    }

    /// <summary>The paid modes follow the stored hash on the menu and the end screen alike.</summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ThePaidModesUnlockOnlyWithTheStoredHash(bool bought)
    {
        TestEnv.Fresh();
        AppStore.SetSellingForTests(bought);
        FullVersionIAP.Instance.RequestToBuyFullVersion(() => { });
        EngineLoop.Frame();
        Assert.Equal(bought, PlayerPrefs.GetString("IAP") == FullVersionIAP.ComputeIAPHash());
        MainMenuScene scene = MainMenuScene.Load();
        Assert.Equal(bought, Unlocked(scene));
        UIEndGame end = EndScreenTests.ShowEndScreen("WheelsOnTheBusFPS", 1);
        ClassroomAvatarSave.Instance.levelToLoad = 3;
        EngineLoop.Frame();
        Assert.Equal(!bought, end.inAppButton.activeSelf);
        Assert.Equal(!bought, end.retryGameLocked.activeSelf);
    }

    /// <summary>Each opener removes its observers before adding them: two opens, one unlock each.</summary>
    [Fact]
    public void OpeningThePopupTwiceRegistersTheObserversOnce()
    {
        TestEnv.Fresh();
        MainMenuScene scene = MainMenuScene.Load();
        OpenPopup(scene);
        GameObject popup = OpenPopup(scene);
        EngineLoop.Frame();
        Assert.Equal(2, Observers().Length);
        AppStore.SetSellingForTests(true);
        Press(popup, "Buy");
        PurchasePopup.AnswerGate(popup, grownUp);
        EngineLoop.Run(1.1f);
        Assert.True(Unlocked(scene));
        Assert.Empty(Observers());
        Assert.Empty(Debug.exceptions);
    }

    static Delegate[] Observers()
    {
        var observers = (Delegate)typeof(FullVersionIAP).GetField("purchaseCompletedObservers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(FullVersionIAP.Instance);
        return observers == null ? new Delegate[0] : observers.GetInvocationList();
    }
}

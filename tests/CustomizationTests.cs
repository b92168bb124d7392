/*
 * Tests for buying bus customisations with the kid's coins and for the saved look. Each test
 * enters the built scene with a coin balance, presses its buttons or drives mouse drags through
 * engine frames, then checks the kid's saved state and what a reloaded or different scene shows.
 * Enter prepares the account before each load. Load returns whatever scene builder ran last. Each
 * test ends by asserting that no exception was logged.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The bus customisation, bought with coins, and the saved look on the other screens.
public class CustomizationTests
{
    /// <summary>
    /// The saved position expected for a sticker that is not on the bus, whether it was never
    /// placed or was dragged off.
    /// </summary>
    static readonly Vector3 Removed = new Vector3(-1000, -1000, -1000);

    /// <summary>Behind the purchase check: the full version bought through the store, the kid's
    /// lists padded as the main menu does, then the scene entered.</summary>
    static CustomizationScene Enter(int coins, int savedColor = -1)
    {
        // Resets the environment and buys the full version through the store, failing the test if
        // the sale is refused. It then pads the kid's lists, stores the coins and the saved
        // colour, and registers assets and scenes before loading.
        TestEnv.Fresh();
        AppStore.SetSellingForTests(true);
        FullVersionIAP.Instance.RequestToBuyFullVersion(() => Assert.Fail("not sold"));
        KidState state = AccountManager.Instance.CurrentKid.state;
        state.InitializeArray();
        state.currentKidCurrency = coins;
        state.currentKidBusColor = savedColor;
        CustomizationScene.RegisterAssets();
        return Load("Customization");
    }

    static CustomizationScene Load(string scene)
    {
        // One frame after the load, CustomizationScene.Current holds the parts of the scene just
        // built.
        SceneManager.LoadScene(scene);
        EngineLoop.Frame();
        return CustomizationScene.Current;
    }

    static KidState State { get { return AccountManager.Instance.CurrentKid.state; } }

    /// <summary>
    /// Presses at from for one frame, moves to `to` while held and runs 0.1 s, then releases and
    /// runs another 0.1 s. Points are world positions converted through the current main camera.
    /// </summary>
    static void Drag(Vector3 from, Vector3 to)
    {
        Input.SetMouse(Camera.main.WorldToScreenPoint(from), true);
        EngineLoop.Frame();
        Input.SetMouse(Camera.main.WorldToScreenPoint(to), true);
        EngineLoop.Run(0.1f);
        Input.SetMouse(Camera.main.WorldToScreenPoint(to), false);
        EngineLoop.Run(0.1f);
    }

    static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.True(Vector3.Distance(expected, actual) < 1e-4f, expected + " != " + actual);
    }

    static Transform Sticker(BusCustomization bus, int index)
    {
        // Inactive children are included; the match is by name prefix, which is unambiguous
        // because the indices go only up to 7.
        return bus.GetComponentsInChildren<DragableStickers>(true).Select(d => d.transform)
            .FirstOrDefault(t => t.name.StartsWith("Sticker" + index));
    }

    [Fact]
    public void PaintAndStickerBoughtWithCoins_StickerMovedToTheDoor_LookShownOnAnotherBus()
    {
        // Paint 0 has no price tab on entry, while paint 3 does.
        CustomizationScene s = Enter(100);
        Assert.Equal("100", s.custom.currencyText.text);
        Assert.False(s.buttons["PaintBus"][0].GetComponent<UnlockableObject>().priceTab.activeSelf);
        Assert.True(s.buttons["PaintBus"][3].GetComponent<UnlockableObject>().priceTab.activeSelf);

        // Paint 3 is bought: the price comes off, the unlock is saved, the cannon fires, the bus turns.
        s.buttons["PaintBus"][3].GetComponent<Button>().Press();
        // 100 minus the price of 20 leaves 80.
        Assert.Equal(80, State.currentKidCurrency);
        Assert.True(State.kidUnlockedPaintList[3]);
        Assert.Equal(3, State.currentKidBusColor);
        // After 0.5 s the cannon is spraying but the hull still shows palette 0; by 1.1 s it shows
        // palette 3.
        EngineLoop.Run(0.5f);
        Assert.True(s.canon.paintFumes[0].isPlaying);
        Assert.Equal(CustomizationScene.Colors[0].mainColor, s.bus2D.primaryHullcolor[0].color);
        EngineLoop.Run(0.6f);
        Assert.Equal(CustomizationScene.Colors[3].mainColor, s.bus2D.primaryHullcolor[0].color);
        Assert.Equal(CustomizationScene.Colors[3].busUnder, s.bus2D.underBusLine.color);
        Assert.Equal("80", s.custom.currencyText.text);

        // Two sections on, sticker 2 is bought and placed once on the bus.
        s.nextSection.Press();
        s.nextSection.Press();
        s.buttons["BuySticker"][2].GetComponent<Button>().Press();
        // Pressed twice with 80 coins, it is charged once (leaving 60) and only one sticker is
        // placed.
        s.buttons["BuySticker"][2].GetComponent<Button>().Press();
        EngineLoop.Run(0.5f);
        Assert.Equal(60, State.currentKidCurrency);
        Transform sticker = Sticker(s.bus2D, 2);
        Assert.Single(s.bus2D.GetComponentsInChildren<DragableStickers>(true));
        Assert.Same(s.bus2D.transform, sticker.parent);

        // Dragged onto the door: it stays there, saved under the door.
        Drag(sticker.position, new Vector3(2.1f, 0.5f, 0));
        Assert.Same(s.bus2D.busDoor.transform, sticker.parent);
        Assert.True(State.doorStickers[2]);
        // The bus is at the origin and the door at (2, 0), so the drop at (2.1, 0.5) is saved as
        // door-local (0.1, 0.5).
        Near(new Vector3(0.1f, 0.5f, 0), State.stickerPositions[2]);

        // Home: the main menu's bus and the FPS bus show the saved look.
        s.home.Press();
        // Home loads the main menu, whose builder replaces Current with a new scene object.
        EngineLoop.Run(0.5f);
        CustomizationScene other = CustomizationScene.Current;
        Assert.NotSame(s, other);
        Assert.Equal("WheelsOnTheBusMainMenu", SceneManager.GetActiveScene().name);
        Assert.Equal(CustomizationScene.Colors[3].mainColor, other.bus2D.primaryHullcolor[0].color);
        Transform restored = Sticker(other.bus2D, 2);
        Assert.Same(other.bus2D.busDoor.transform, restored.parent);
        Near(new Vector3(0.1f, 0.5f, 0), restored.localPosition);
        // The cockpit hull receives the main colour through its material's _Color04 property.
        Assert.Equal(CustomizationScene.Colors[3].mainColor, other.fpsBus.hullMeshes[0].material.GetColor("_Color04"));
        Assert.Empty(Debug.exceptions);
    }

    /// <summary>
    /// Each kind is tried once with 10 coins, below the price of 20, and once with 30, above it.
    /// </summary>
    [Theory]
    [InlineData("ChangeTire", 4, 10)]
    [InlineData("ChangeTire", 4, 30)]
    [InlineData("ChangeSteeringWheel", 3, 10)]
    [InlineData("ChangeSteeringWheel", 3, 30)]
    [InlineData("ChangeBobbleHead", 2, 10)]
    [InlineData("ChangeBobbleHead", 2, 30)]
    [InlineData("ChangeDecoration", 1, 10)]
    [InlineData("ChangeDecoration", 1, 30)]
    public void ItemBoughtOnlyWithEnoughCoins_UnlockSavedByIndex_ShownOnReturn(string kind, int index, int coins)
    {
        CustomizationScene s = Enter(coins);
        Customization c = s.custom;
        // Tires are in the second 2D section, reached with one NextSection. The other kinds sit in
        // the cockpit, reached through the 3D toggle, which makes the camera perspective.
        bool cockpit = kind != "ChangeTire";
        if (cockpit) s.toggle.Press();
        else s.nextSection.Press();
        Assert.Equal(cockpit, !Camera.main.orthographic);
        UnlockableObject item = s.buttons[kind][index].GetComponent<UnlockableObject>();
        item.GetComponent<Button>().Press();
        bool bought = coins >= CustomizationScene.Price;
        // A refused purchase leaves an iTween on the price tab; a successful one does not.
        Assert.Equal(!bought, item.priceTab.GetComponent<iTween>() != null);
        EngineLoop.Run(1f);
        var unlocked = kind == "ChangeTire" ? State.kidUnlockedTireList : kind == "ChangeSteeringWheel" ? State.kidUnlockedSteeringList
            : kind == "ChangeBobbleHead" ? State.kidUnlockedBobbleHeads : State.kidUnlockedHangingThings;
        Assert.Equal(bought, unlocked[index]);
        // Entries past index 0 are counted because index 0 may already be unlocked. Every tested
        // index is at least 1, so a purchase makes this count exactly 1.
        Assert.Equal(bought ? 1 : 0, unlocked.Skip(1).Count(u => u));
        Assert.Equal(bought ? coins - CustomizationScene.Price : coins, State.currentKidCurrency);
        // The item shown: the wheels' texture or the cockpit part, named after its index.
        bool Shown(CustomizationScene sc)
        {
            Customization cu = sc.custom;
            // What shows each kind: the wheels' texture, the steering wheel, the bobble head or
            // the decoration. Its name must contain the index.
            Object shown = kind == "ChangeTire" ? sc.bus2D.wheelRenderers[0].GetComponent<SkinnedMeshRenderer>().material.mainTexture
                : kind == "ChangeSteeringWheel" ? cu.wheelLit : kind == "ChangeBobbleHead" ? cu.bobbleHead : (Object)cu.decoration;
            return shown != null && shown.name.Contains(index.ToString());
        }
        Assert.Equal(bought, Shown(s));
        // The driving component follows the newly chosen steering wheel.
        if (kind == "ChangeSteeringWheel") Assert.Same(c.wheelLit, c.busDrivingRef.steeringWheel);

        // Back in 2D, then entering again: the bought button has lost its price and lock, the item shows.
        if (cockpit) s.toggle.Press();
        Assert.True(Camera.main.orthographic);
        // After leaving 3D the paint section (0) is visible again. The tire case never left 2D, so
        // the tire section (1) is still showing.
        Assert.True(s.custom.TwoDScrolls[cockpit ? 0 : 1].activeInHierarchy);
        // Reloading rebuilds the scene from the saved state only.
        s = Load("Customization");
        item = s.buttons[kind][index].GetComponent<UnlockableObject>();
        Assert.Equal(bought, item.isUnlocked);
        Assert.Equal(!bought, item.priceTab.activeSelf);
        Assert.Equal(bought, Shown(s));
        Assert.Empty(Debug.exceptions);
    }

    [Fact]
    public void StickerDroppedOnTheBodyStays_RestoredDraggable_OffTheBusRemovedWithItsMarker()
    {
        CustomizationScene s = Enter(50);
        s.nextSection.Press();
        s.nextSection.Press();
        s.buttons["BuySticker"][2].GetComponent<Button>().Press();
        // The new sticker is grabbed at the bus origin and dropped on the Body zone. With the bus
        // at the origin, the saved position equals the world drop point.
        Drag(s.bus2D.transform.position, new Vector3(-1.5f, 0.5f, 0));
        Assert.Same(s.bus2D.transform, Sticker(s.bus2D, 2).parent);
        Assert.False(State.doorStickers[2]);
        Near(new Vector3(-1.5f, 0.5f, 0), State.stickerPositions[2]);

        // Entering again: the sticker is back, placed once, and can be dragged onto the door, then off the bus.
        s = Load("Customization");
        Transform sticker = Sticker(s.bus2D, 2);
        Near(new Vector3(-1.5f, 0.5f, 0), sticker.localPosition);
        s.nextSection.Press();
        s.nextSection.Press();
        // Buying an already placed sticker again does not add a second copy.
        s.buttons["BuySticker"][2].GetComponent<Button>().Press();
        Assert.Single(s.bus2D.GetComponentsInChildren<DragableStickers>(true));
        Drag(sticker.position, new Vector3(2.1f, 0.5f, 0));
        Assert.True(State.doorStickers[2]);
        // (0, 4) lies above both sticker zones, so the drop removes the sticker. Unity's == null
        // is true for a destroyed object after the frame.
        Drag(sticker.position, new Vector3(0, 4, 0));
        EngineLoop.Frame();
        Assert.True(sticker == null);
        Assert.Equal((Removed, false), (State.stickerPositions[2], State.doorStickers[2]));
        // Sticker 0 was never placed, so it keeps the removed marker.
        Assert.Equal(Removed, State.stickerPositions[0]);
        Assert.False(s.custom.placedStickers[2]);
        Assert.Empty(s.bus2D.allStickers);

        CustomizationScene other = Load("WheelsOnTheBusMainMenu");
        Assert.Null(Sticker(other.bus2D, 2));
        Assert.Empty(Debug.exceptions);
    }

    [Fact]
    public void In3DTheArrowAndADragOnAnItemScrollTheCockpitItems()
    {
        CustomizationScene s = Enter(0);
        s.toggle.Press();
        EngineLoop.Frame();
        ScrollRect scroll = s.custom.threeDScrollRect;
        // The cockpit items start scrolled fully left.
        Assert.Equal(0f, scroll.horizontalNormalizedPosition, 3);
        var press = new PointerEventData(EventSystem.current);
        // Holding the right arrow for 0.3 s, then running 1 s after release, leaves the scroll
        // partway or fully to the right.
        ExecuteEvents.Execute(s.rightArrow, press, ExecuteEvents.pointerDownHandler);
        EngineLoop.Run(0.3f);
        ExecuteEvents.Execute(s.rightArrow, press, ExecuteEvents.pointerUpHandler);
        EngineLoop.Run(1f);
        float scrolled = scroll.horizontalNormalizedPosition;
        Assert.InRange(scrolled, 0.1f, 1f);
        // A 100-pixel rightward drag on an item moves the content right. Over the 800-unit
        // scrollable range, this lowers the normalized position by 0.125.
        ExecuteEvents.Drag(s.buttons["ChangeBobbleHead"][1], new Vector2(500, 100), new Vector2(600, 100));
        Assert.Equal(scrolled - 100f / 800f, scroll.horizontalNormalizedPosition, 3);
        Assert.Empty(Debug.exceptions);
    }

    [Fact]
    public void SavedColourTintsTheCannon_ItsHandleSpraysItAgain()
    {
        // Saved palette 5 must tint both the cannon pipe and the hull on entry, without firing the
        // cannon.
        CustomizationScene s = Enter(0, 5);
        Assert.Equal(CustomizationScene.Colors[5].mainColor, s.canon.cannonPipe.color);
        Assert.Equal(CustomizationScene.Colors[5].mainColor, s.bus2D.primaryHullcolor[0].color);
        Assert.False(s.canon.paintFumes[0].isPlaying);
        // The handle starts at world (-4, 3).
        Drag(s.handle.transform.position, new Vector3(-3, 0, 0));   // a third of the screen across: not yet
        Assert.False(s.canon.paintFumes[0].isPlaying);
        // Dragging the handle far enough fires the cannon again, and the fumes take the saved
        // palette's main colour.
        Drag(s.handle.transform.position, new Vector3(7, 0, 0));
        Assert.True(s.canon.paintFumes[0].isPlaying);
        Assert.Equal(CustomizationScene.Colors[5].mainColor, s.canon.paintFumes[0].main.startColor.color);
        Assert.Empty(Debug.exceptions);
    }
}

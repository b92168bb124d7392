/*
 * Keeps one kid's progress, currency and bus customization for XML storage, with each unlock list
 * sized by a matching count field. InitializeArray fills any empty list to its count, unlocks the
 * first entry for paints, tires, steering and stickers, and lays out default sticker positions.
 * UnlockEverything marks every existing entry true. Both finish with SaveUpdate, which flags
 * AccountManager's current kid for update, saves user data and starts a fetch request chain, so
 * AccountManager must already hold a current kid.
 */
using System;
using UnityEngine;
using System.Xml.Serialization;
using System.Collections.Generic;

public class KidState
{
    [XmlElement("totalTime")]
    public uint totalTime;
    [XmlElement("lastSessionTime")]
    public uint lastSessionTime;
    [XmlElement("HasPassedLicense")]
    public bool hasPassedLicense;
    [XmlElement("CurrentKidPanelProgression")]
    public int currentKidPanelProgression;
    [XmlElement("CurrentKidTraficLightsProgression")]
    public int currentKidTraficLightsProgression;
    [XmlElement("CurrentKidCleanBus")]
    public int currentKidCleanBus;
    [XmlElement("CurrentKidRightPath")]
    public int currentKidRightPath;
    [XmlElement("HasAlreadyPlayedWheelsOnTheBus")]
    public bool hasAlreadyPlayedWheelsOnTheBus;
    [XmlElement("HasAlreadyPlayerWheelsOnTheBusFps")]
    public bool hasAlreadyPlayedWheelsOnTheBusFps;
    [XmlElement("HasAlreadyPlayedCalterelBus")]
    public bool hasAlreadyPlayedCalterelBus;
    [XmlElement("HasAlreadyGrabbedCalterelKids")]
    public bool hasAlreadyGrabbedCalterelKids;

    [XmlElement("LastLevelPlayed")]
    public int lastLevelPlayed;
    [XmlElement("CurrentKidCurrency")]
    public int currentKidCurrency;

    /// <summary>
    /// Set on construction and again by KidData.FlagUpdate whenever a flag other than STATE_NONE is
    /// set.
    /// </summary>
    [XmlElement("lastUpdate")]
    public DateTime lastUpdate = DateTime.UtcNow;
    [XmlElement("lastSessionDate")]
    public DateTime lastSessionDate;

    /// <summary>
    /// Sizes fullyCompletedLevels; the paint, steering, hanging, bobble-head, tire and sticker
    /// counts size their own lists in the same way.
    /// </summary>
    [XmlElement("NumberOfLevels")]
    public int NumberOfLevels = 20;

    [XmlArray("FullyCompletedLevels")]
    public List<bool> fullyCompletedLevels = new List<bool>();


    [XmlElement("CurrentKidLicenseNumber")]
    public string CurrentKidLicenseNumber = string.Empty;

    [XmlElement("LastUnlockedLevel")]
    public int lastUnlockedLevel = 1;

    [XmlElement("NumberOfPaints")]
    public int numberOfPaints = 8;
    [XmlArray("KidUnlockedPaintList")]
    public List<bool> kidUnlockedPaintList = new List<bool>();


    [XmlElement("NumberOfSteering")]
    public int numberOfSteering = 7;
    [XmlArray("KidUnlockedSteeringList")]
    public List<bool> kidUnlockedSteeringList = new List<bool>();

    [XmlElement("NumberOfHangingThings")]
    public int numberOfHangingThings = 3;

    [XmlArray("KidUnlockedHangingThings")]
    public List<bool> kidUnlockedHangingThings = new List<bool>();

    [XmlElement("NumberOfBobbleHeads")]
    public int numberOfBobbleHeads = 3;

    [XmlArray("KidUnlockedBobbleHeads")]
    public List<bool> kidUnlockedBobbleHeads = new List<bool>();

    [XmlElement("NumberOfTires")]
    public int numberOfTires = 8;
    [XmlArray("KidUnlockedTireList")]
    public List<bool> kidUnlockedTireList = new List<bool>();

    [XmlElement("NumberOfStickers")]
    public int numberOfStickers = 8;
    [XmlArray("KidUnlockedStickers")]
    public List<bool> kidUnlockedStickers = new List<bool>();

    /// <summary>
    /// Holds one position per sticker, filled by SetStickersPositions; UnlockEveryList writes to it
    /// at the same index as kidUnlockedStickers.
    /// </summary>
    [XmlArray("StickerPositions")]
    public List<Vector3> stickerPositions = new List<Vector3>();

    /// <summary>
    /// Sized by numberOfStickers, not by a count of its own, and left unchanged by
    /// UnlockEverything.
    /// </summary>
    [XmlArray("DoorStickers")]
    public List<bool> doorStickers = new List<bool>();
    [XmlElement("CurrentKidBusColor")]
    public int currentKidBusColor = -1;
    [XmlElement("CurrentKidSteeringInteger")]
    public int currentKidSteeringInteger = -1;
    [XmlElement("CurrentKidBobbleHeadInteger")]
    public int currentKidBobbleHeadInteger = -1;
    [XmlElement("CurrentKidDecorationInteger")]
    public int currentKidDecorationInteger = -1;
    [XmlElement("CurrentKidTires")]
    public int currentKidTire = -1;

    public KidState()
    {
    }

	/// <summary>
	/// Compares total play time only; equal times count as more advanced, so 300 against 300
	/// returns true.
	/// </summary>
	public bool IsMoreAdvancedThan(KidState otherKid)
	{
		return totalTime >= otherKid.totalTime;
	}

    public void InitializeArray()
    {
        // Lists that already hold entries are left as they are, so loaded progress is not reset;
        // with numberOfPaints at 8, an empty paint list becomes true followed by seven false.
        SetLists(kidUnlockedPaintList, numberOfPaints, true);
        SetLists(kidUnlockedTireList, numberOfTires, true);
        SetLists(kidUnlockedSteeringList, numberOfSteering, true);
        SetLists(kidUnlockedStickers, numberOfStickers, true);
        SetLists(doorStickers, numberOfStickers, false);
        SetLists(kidUnlockedHangingThings, numberOfHangingThings, false);
        SetLists(kidUnlockedBobbleHeads, numberOfBobbleHeads, false);
        SetLists(fullyCompletedLevels, NumberOfLevels, false);
        SetStickersPositions();
        SaveUpdate();
    }

    public void UnlockEverything()
    {
        UnlockEveryList(kidUnlockedPaintList, false);
        UnlockEveryList(kidUnlockedTireList, false);
        UnlockEveryList(kidUnlockedSteeringList, false);
        UnlockEveryList(kidUnlockedStickers, true);
        UnlockEveryList(kidUnlockedHangingThings, false);
        UnlockEveryList(kidUnlockedBobbleHeads, false);
        // Matches the default NumberOfLevels of 20; fullyCompletedLevels and doorStickers are not
        // changed.
        lastUnlockedLevel = 20;
        SaveUpdate();
    }

    void UnlockEveryList(List<bool> currentList, bool isStickers)
    {
        // Only existing entries are set, so a list that was never initialised stays empty. For
        // stickers, the matching position, when present, gets the value SetStickersPositions gives
        // the first sticker.
        if (currentList.Count != 0)
            for (int i = 0; i < currentList.Count; i++)
            {
                currentList[i] = true;
                if (isStickers && i < stickerPositions.Count)
                {
                    stickerPositions[i] = new Vector3(-1000.0f, -1000.0f, -1000.0f);
                }
            }
    }

    /// <summary>
    /// A list that already has entries is never resized, even when its count differs from
    /// listNumber. With unlockFirst the first entry is true, meaning unlocked.
    /// </summary>
    void SetLists(List<bool> currentList, int listNumber, bool unlockFirst)
    {
        // if nothing is set
        if (currentList.Count == 0)
        {
            // With listNumber 3 and unlockFirst true, the list becomes true, false, false; a count
            // of zero or less adds nothing.
            for (int i = 0; i < listNumber; i++)
            {
                if (i == 0 && unlockFirst)
                {
                    currentList.Add(true);
                    Debug.Log("adding element");

                }
                else
                {
                    currentList.Add(false);
                    Debug.Log("adding element");
                }

            }
        }
    }

    void SetStickersPositions()
    {
        // Runs only on an empty list: the first sticker, which InitializeArray unlocks, starts at
        // (-1000, -1000, -1000), and the rest start at the origin.
        if (stickerPositions.Count == 0)
        {
            for (int i = 0; i < numberOfStickers; i++)
            {
                if (i == 0)
                {
                    stickerPositions.Add(new Vector3(-1000, -1000, -1000));
                }
                else
                {
                    stickerPositions.Add(Vector3.zero);
                }
            }
        }
    }

    private void SaveUpdate()
    {
        // KidState holds no link to its kid, so this marks whichever kid AccountManager has as
        // current, then saves and starts a chain-and-fetch request.
        AccountManager.Instance.forceUserUpdate = true;
        AccountManager.Instance.CurrentKid.FlagUpdate = KidFlagUpdate.STATE_UPDATE;
        AccountManager.Instance.SaveUserData();
        RequestManager.Instance.RequestChain(null, RequestChainType.ChainAndFetch);
    }

}

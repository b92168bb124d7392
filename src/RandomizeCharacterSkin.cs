/*
 * Gives this character a random Spine skin when it starts. It collects the skeleton's skin names,
 * leaving out those containing any of the listed words. It then picks one at a random index,
 * applies it and resets the skeleton to its setup pose.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;
using Spine;

public class RandomizeCharacterSkin : MonoBehaviour
{
    List<string> allSkins = new List<string>();
    
    // Start is called before the first frame update
    void Start()
    {
        GetRandomSkin();
        allSkins.Shuffle();
        int rand = UnityEngine.Random.Range(0, allSkins.Count);
        GetComponentInChildren<SkeletonAnimator>().skeleton.SetSkin(allSkins[rand]);
        // Resets bones and slots to the setup pose so that the new skin's attachments are the ones
        // shown.
        GetComponentInChildren<SkeletonAnimator>().skeleton.SetToSetupPose();
    }

    public void GetRandomSkin()
    {
        foreach (Skin s in GetComponentInChildren<SkeletonAnimator>().skeleton.data.skins)
        {
            // Contains is case-sensitive, so only names containing lowercase "default" are
            // excluded by that check.
            if(!s.name.Contains("Back") && !s.name.Contains("Teacher") && !s.name.Contains("Driver") && !s.name.Contains("Outline") && !s.name.Contains("Highlighted") && !s.name.Contains("default"))
            {
                allSkins.Add(s.name);
            }
        }
        allSkins.Shuffle();
    }
}

/*
 * Decides whether a dragged avatar may be dropped into this zone and, if it may, records it there.
 * TriggerDrop checks the avatar against the zone's filter flags and its capacity, and every
 * rejection goes through DoReset. Avatars that pass lose walking and dribbling, may drop what they
 * hold, and go through AddAvatarToZone. AddAvatarToZone centers the avatar if asked, appends it to
 * avatarsInZone and sets its Spine sorting order. RemoveAvatar undoes the sorter change, and
 * subclasses hook in through the virtual methods.
 */
using System;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;

public class AvatarDropZone : MonoBehaviour {
	#region variables

	public bool onlyAcceptKidsWithNothingOrABasketBall = false;
	public bool noMariaAllowed = false;
	public bool mariaOnly = false;
	public bool centerAvatar = false;
	public bool kidsOnly = false;
	public bool dropHeldItem = false;
	public int maxAvatars;
	public List<GameObject> avatarsInZone = new List<GameObject>();
	public int avatarSortingOrder = 0;
	public bool keepNormalAnimationFlow = true;
	public bool revertIfNotOkay = true;
	public Vector3 centerOffset;

	#endregion

	#region api

	void Start() {
	}

	public bool IsFull() {
		// Uses >=, so a zone with maxAvatars of 0 counts as full from the start and turns away
		// every drop.
		return avatarsInZone.Count >= maxAvatars;
	}

	// @return true if animation flow should continue.
	public bool TriggerDrop(GameObject avatar) {
		
		AvatarController avControl = avatar.GetComponent<AvatarController>();
		if(noMariaAllowed && avControl.IsTeacher) {
			return DoReset(avControl);
		}
		if(onlyAcceptKidsWithNothingOrABasketBall && avControl.GetHeld() != null) {
			return DoReset(avControl);
		}
		if(kidsOnly && avControl.IsTeacher == true) {
			return DoReset(avControl);
		}

		if(mariaOnly && avControl.IsTeacher == false) {
			return DoReset(avControl);
		}

		//don't allow walking and dribbling while inside classroom
		avControl.SetWalkAndDribbleToFalse();

		// if zone is already full...
		if(IsFull()) {
			// Walking and dribbling were already switched off above, so they stay off even when a
			// full zone turns the avatar away.
			return DoReset(avControl);
		}
		//if this is mat or chair, we need to drop the ball if it is being held
		if (dropHeldItem == true && avControl.GetHeld() != null) {
			avControl.DropObject(false);
		}

		AddAvatarToZone(avatar);

		SpecializeAddToZoneAction(avatar);

		return keepNormalAnimationFlow;
	}

	/// <summary>
	/// Supplies TriggerDrop's return value. With revertIfNotOkay set, it sends the avatar back and
	/// returns false. Otherwise it returns true, so a refused avatar keeps its normal animation
	/// flow and stays where it was dropped without joining the zone.
	/// </summary>
	private bool DoReset(AvatarController avControl) {
		if(revertIfNotOkay) {
			avControl.ResetAvatarPosition();
			return false;
		}
		return true;
	}

	public void AddAvatarToZone(GameObject avatar) {
		if(centerAvatar) {
			CenterAvatar(avatar);
		}

		avatarsInZone.Add(avatar);

		// A sorting order of 0 leaves the y-based sorter running. Any other value turns the sorter
		// off, so it stops recomputing the order from the avatar's y position.
		if(avatarSortingOrder != 0) {
			avatar.GetComponentInChildren<AvatarZOrderSorter>().enabled = false;
		}
		avatar.GetComponent<AvatarController>().SpineReorder(avatarSortingOrder);
	}

	public void Empty() {
		avatarsInZone.Clear();
	}

	public void RemoveAvatar(GameObject avatar, bool fromButton = false) {
		// Re-enables the sorter whatever the zone's sorting order, so it also runs for avatars
		// whose sorter this zone never disabled.
		avatar.GetComponentInChildren<AvatarZOrderSorter>().enabled = true;
		avatarsInZone.Remove(avatar);
	}

	public virtual void CenterAvatar(GameObject avatar) {
		iTween.MoveTo(avatar,transform.position + centerOffset, 0.25f);
	}

	public virtual void DraggedAvatar(GameObject avatar) {
	}

	public virtual void TappedAvatar(GameObject avatar) {
	}

	public GameObject GetAvatar(int id) {
		// Any id at or past the count gives null. For example, with 2 avatars in the zone, id 2
		// returns null.
		if(avatarsInZone.Count <= id) {
			return null;
		}
		return avatarsInZone[id];
	}

	public List<GameObject> GetAllAvatarInZone() {
		// Returns the live list, not a copy, so a caller that edits it changes the zone's
		// contents.
		return avatarsInZone;
	}

	protected virtual void SpecializeAddToZoneAction(GameObject avatar) {
	}

	protected virtual void SpecializeDragAction(GameObject avatar) {
	}

	#endregion

}

/*
 * Lets a draggable sticker be dropped onto the bus. On release, the sticker's position is tested
 * against the customization's sticker colliders in list order. The first collider that contains it
 * decides the parent: the bus door for a collider named "Door", otherwise the 2D bus. The door
 * flag and position are then saved. If no collider contains it, its saved slot is cleared, user
 * data is saved and a request chain started, and the object is removed from the bus's sticker list
 * and destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

public class DragableStickers : MultiTouchDragableObject
{
    public Customization customRef;
    public int stickerIndex;

    public bool isDoorSticker = false;
    bool isColliderContainsStickers;

    public override void OnTouchDown()
    {
        base.OnTouchDown();
        // Cleared on every touch so a successful earlier drop cannot suppress the removal path on
        // a later release.
        isColliderContainsStickers = false;
    }

    public override void OnTouchUp()
    {
        base.OnTouchUp();
        for (int i = 0; i < customRef.stickersCollider.Count; i++)
        {
            // Because of the break, only the first containing collider counts, so overlapping
            // colliders resolve by list order.
            if (customRef.stickersCollider[i].bounds.Contains(transform.position))
            {
                if (customRef.stickersCollider[i].name == "Door")
                {
                    AccountManager.Instance.CurrentKid.state.doorStickers[stickerIndex] = true;
                    this.transform.SetParent(customRef.busDoor.transform);
                }
                else
                {
                    AccountManager.Instance.CurrentKid.state.doorStickers[stickerIndex] = false;
                    this.transform.SetParent(customRef.bus2D.transform);
                }

                customRef.SaveCurrentStickerPosition(this.gameObject, stickerIndex);
                isColliderContainsStickers = true;
                break;
            }
        }

        if (!isColliderContainsStickers)
        {
            // Dropped outside every collider: the far-off position marks the slot as unplaced
            // and it is no longer a door sticker before the object is destroyed.
            AccountManager.Instance.CurrentKid.state.stickerPositions[stickerIndex] = new Vector3(-1000, -1000, -1000);
            AccountManager.Instance.CurrentKid.state.doorStickers[stickerIndex] = false;
            customRef.placedStickers[stickerIndex] = false;
            SaveUpdate();
            customRef.bus2D.GetComponent<BusCustomization>().allStickers.Remove(this.gameObject);
            Destroy(gameObject);
        }
    }

    protected override void OnDrag()
    {
        base.OnDrag();
    }

    void SaveUpdate()
    {
        // Called only on the removal path; a successful drop goes through
        // SaveCurrentStickerPosition instead.
        AccountManager.Instance.forceUserUpdate = true;
        AccountManager.Instance.CurrentKid.FlagUpdate = KidFlagUpdate.STATE_UPDATE;
        AccountManager.Instance.SaveUserData();
        RequestManager.Instance.RequestChain(null, RequestChainType.ChainAndFetch);
    }
}

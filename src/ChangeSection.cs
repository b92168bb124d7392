/*
 * Rotates three scroll panels through current, previous and next slots and shows only the current
 * one. Start and ResetScrollState put paint in current, tire in previous and sticker in next.
 * NextScroll and PreviousScroll rotate the slots in opposite directions, play a click, then hide
 * the other two panels. A separate index wraps between 0 and 2 alongside the rotation.
 */
using UnityEngine;

public class ChangeSection : MonoBehaviour
{
    public GameObject paintScroll;
    public GameObject tireScroll;
    public GameObject stickerScroll;

    /// <summary>
    /// Stays within 0 to 2 and wraps: NextScroll steps 2 back to 0 and PreviousScroll steps 0 up to
    /// 2.
    /// </summary>
    private int currentScrollIndex = 1;

    public Transform rightPosition;
    public Transform middlePosition;
    public Transform leftPosition;

    private GameObject currentScroll;
    private GameObject previousScroll;
    private GameObject nextScroll;

    // Use this for initialization
    void Start()
    {
        currentScroll = paintScroll;
        previousScroll = tireScroll;
        nextScroll = stickerScroll;
    }

    public void NextScroll()
    {
        SoundManager.Instance.PlaySound("sfx/click");
        // From the start state (paint, tire, sticker as current, previous, next) this yields tire
        // current, sticker previous and paint next.
        GameObject tempScroll = currentScroll;
        currentScroll = previousScroll;
        previousScroll = nextScroll;
        nextScroll = tempScroll;

        previousScroll.SetActive(false);
        nextScroll.SetActive(false);
        currentScroll.SetActive(true);

        if (currentScrollIndex < 2)
        {
            currentScrollIndex++;
        }
        else if (currentScrollIndex >= 2)
        {
            currentScrollIndex = 0;
        }
    }

    public void PreviousScroll()
    {
        SoundManager.Instance.PlaySound("sfx/click");
        // From the start state this yields sticker current, tire next and paint previous, the
        // reverse of NextScroll.
        GameObject tempScroll = currentScroll;
        currentScroll = nextScroll;
        nextScroll = previousScroll;
        previousScroll = tempScroll;

        previousScroll.SetActive(false);
        nextScroll.SetActive(false);
        currentScroll.SetActive(true);

        if (currentScrollIndex > 0)
        {
            currentScrollIndex--;
        }
        else if (currentScrollIndex <= 0)
        {
            currentScrollIndex = 2;
        }
    }

    void ChangeImages(int index)
    {
    }

	public void ResetScrollState()
	{
		currentScroll = paintScroll;
        previousScroll = tireScroll;
        nextScroll = stickerScroll;
	}
}

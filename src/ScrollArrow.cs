/*
 * Makes a held arrow button scroll the customization's threeDScrollRect. Start finds the
 * Customization in the scene and picks a direction from the object's name: -1 if it contains
 * "Right", otherwise 1. Pointer down plays a click and sets a held flag, and pointer up clears it.
 * While the flag is held, Update sets a velocity of 500 in that direction each frame until the
 * normalized position reaches the matching end.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ScrollArrow : EventTrigger {
    [SerializeField]
    public GameObject leftArrow;
    [SerializeField]
    public GameObject rightArrow;

    Customization customizationRef;

    public bool isLeftArrowActive = true;
    public bool isRightArrowActive = true;

    int scrollDirection;
    bool buttonClicked;

    void Start ()
	{
        customizationRef = FindObjectOfType<Customization>();

        if (gameObject.name.Contains("Right"))
        {
            // A negative velocity moves the content left, which raises the normalized position
            // toward 1.
            scrollDirection = -1;
        }
        else
        {
            scrollDirection = 1;
        }
    }

    void Update()
    {
        if (buttonClicked)
        {
            if (scrollDirection == -1 && customizationRef.threeDScrollRect.horizontalNormalizedPosition < 1)
            {
                // A position of exactly 0 is nudged to 0.001 before the velocity is applied. Once
                // the position reaches 1 this branch is skipped, so no new velocity is set at the
                // right end.
                customizationRef.threeDScrollRect.horizontalNormalizedPosition = Mathf.Max(0.001f, customizationRef.threeDScrollRect.horizontalNormalizedPosition);
                customizationRef.threeDScrollRect.velocity = new Vector2(scrollDirection * 500f, 0);
            }
            else if (scrollDirection == 1 && customizationRef.threeDScrollRect.horizontalNormalizedPosition > 0)
            {
                // Mirror of the right arrow: 1 is nudged to 0.999, and at 0 the branch is skipped.
                customizationRef.threeDScrollRect.horizontalNormalizedPosition = Mathf.Min(0.999f, customizationRef.threeDScrollRect.horizontalNormalizedPosition);
                customizationRef.threeDScrollRect.velocity = new Vector2(scrollDirection * 500f, 0);
            }
        }
    }

    public override void OnPointerDown(PointerEventData data)
    {
        SoundManager.Instance.PlaySound("sfx/click");
        buttonClicked = true;
    }

    public override void OnPointerUp(PointerEventData data)
    {
        buttonClicked = false;
    }
}

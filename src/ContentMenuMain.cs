using System.Collections;
using UnityEngine;

/// <summary>
/// The dashboard's main panel (the user panel and its buttons). Its tips appear a moment after it
/// has slid in.
/// </summary>
public class ContentMenuMain : AbstractContentMenu
{
    public GameObject createAccountTip;
    public GameObject rateUsPopup;
    public CurrentKidWidget currentKidWidget;
    public float tipDelay = 1f;

    public void ShowCreateAccountTipAfterDelay()
    {
        StartCoroutine(ShowAfterDelay(createAccountTip));
    }

    /// <summary>
    /// The popup counts as seen once shown, so it is not offered again.
    /// </summary>
    public IEnumerator ShowRateUsPopupAfterDelay()
    {
        yield return ShowAfterDelay(rateUsPopup);
        AccountManager.Instance.HasSeenRateUsPopup = true;
    }

    /// <summary>
    /// After a log-in the account's kids replace the local ones: once the panel is in, the first
    /// kid not deleted becomes the current kid.
    /// </summary>
    public IEnumerator ChangeKidAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        AccountManager.Instance.SetCurrentKidFirstNonDelete();
        currentKidWidget.Refresh();
    }

    private IEnumerator ShowAfterDelay(GameObject popup)
    {
        yield return new WaitForSeconds(tipDelay);
        popup.SetActive(true);
    }
}

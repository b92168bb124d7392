using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the current kid's name on the dashboard; refreshed when a menu closes.
/// </summary>
public class CurrentKidWidget : MonoBehaviour
{
    public Text kidName;

    public void Refresh()
    {
        kidName.text = AccountManager.Instance.CurrentKid.FirstName;
    }
}

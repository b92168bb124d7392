using UnityEngine;

/// <summary>
/// A content panel of the parents' dashboard, which shows one at a time. The panel slides in and
/// out through its UISlide, or is simply switched on and off when it has none. A panel with
/// nothing of its own (the practice menu) uses this class as it is.
/// </summary>
public class AbstractContentMenu : MonoBehaviour
{
    public UISlide slide;

    public virtual void SetVisibility(bool visible)
    {
        if (slide == null)
        {
            gameObject.SetActive(visible);
        }
        else if (visible)
        {
            slide.SlideIn();
        }
        else
        {
            slide.SlideOut();
        }
    }
}

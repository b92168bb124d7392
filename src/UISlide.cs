using UnityEngine;

/// <summary>
/// Slides a dashboard panel between its hidden and shown local positions: in over
/// animationDurationIn seconds, out over animationDurationOut, and switched off once out. A
/// duration of 0 moves it at once.
/// </summary>
public class UISlide : MonoBehaviour
{
    public Vector3 hiddenPosition = new Vector3(2048f, 0f, 0f);
    public Vector3 shownPosition = Vector3.zero;
    public float animationDurationIn = 1f;
    public float animationDurationOut = 0.5f;

    private Vector3 from;
    private Vector3 to;
    private float duration;
    private float elapsed;
    private bool sliding = false;
    private bool hideWhenDone = false;

    public void SlideIn()
    {
        if (!gameObject.activeSelf)
        {
            transform.localPosition = hiddenPosition;
            gameObject.SetActive(true);
        }
        Slide(shownPosition, animationDurationIn, false);
    }

    public void SlideOut()
    {
        if (gameObject.activeInHierarchy)
        {
            Slide(hiddenPosition, animationDurationOut, true);
        }
    }

    private void Slide(Vector3 target, float time, bool hide)
    {
        from = transform.localPosition;
        to = target;
        duration = time;
        elapsed = 0f;
        hideWhenDone = hide;
        sliding = true;
        if (duration <= 0f)
        {
            Finish();
        }
    }

    void Update()
    {
        if (!sliding)
        {
            return;
        }
        elapsed += Time.deltaTime;
        float t = Mathf.Clamp01(elapsed / duration);
        // Eases in and out.
        transform.localPosition = Vector3.Lerp(from, to, t * t * (3f - 2f * t));
        if (t >= 1f)
        {
            Finish();
        }
    }

    private void Finish()
    {
        transform.localPosition = to;
        sliding = false;
        if (hideWhenDone)
        {
            gameObject.SetActive(false);
        }
    }
}

/*
 * Animates one reward coin: Move rotates the object, then the coin sprite flies to a target
 * transform, after which the on-screen coin count goes up by one and the object destroys itself.
 * Init must set the target before Move's rotation finishes, since the flight reads it.
 */
using UnityEngine;
using UnityEngine.UI;

public class CoinBehaviour : MonoBehaviour
{

    public ParticleSystem particles;
    public ParticleSystem completeParticles;
    public GameObject coinGO;
    public GameObject shadow;
    public Text coinText;

    private Transform _target;
    private Vector3 _targetRotate = new Vector3(0f, 0f, -3.5f);

    public void Init(Transform p_target)
    {
        _target = p_target;
    }

    /// <summary>
    /// Updates the coin text.
    /// </summary>
    public void UpdateCoinText()
    {
        // int.Parse throws if the label text is not a whole number.
        int _coins = int.Parse(coinText.text);
        _coins += 1;
        coinText.text = _coins.ToString();
    }

    public void Move()
    {
        // iTween calls OnCompleteMove by name on this object when the rotation ends.
        iTween.RotateTo(gameObject,
                       iTween.Hash(
                           "rotation", _targetRotate,
                           "speed", 10,
                           "easetype", iTween.EaseType.linear,
                           "oncomplete", "OnCompleteMove"));
    }

    private void OnCompleteMove()
    {
        SoundManager.Instance.PlaySound("SFXAudio/CoinDrops");
        shadow.SetActive(false);
        particles.Play();
        // The tween runs on coinGO, so oncompletetarget sends OnCompleteFly back to this object.
        iTween.MoveTo(coinGO,
                      iTween.Hash(
                          "position", _target.position,
                          "time", 0.75f,
                          "easetype", iTween.EaseType.linear,
                          "oncomplete", "OnCompleteFly",
                          "oncompletetarget", gameObject));
    }

    private void OnCompleteFly()
    {
        UpdateCoinText();
        particles.Stop();
        coinGO.GetComponent<SpriteRenderer>().enabled = false;
        completeParticles.Play();
        // The 2-second delay lets completeParticles play before the object, and its particles, are
        // destroyed.
        Invoke("Disable", 2f);
    }

    void Disable()
    {
        Destroy(gameObject);
    }
}

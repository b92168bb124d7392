/*
 * Controls the full-version purchase popup around the FullVersionIAP singleton. A buy press opens
 * the age verification gate only when a connection exists. The gate's correct-age callback,
 * registered in Start, requests the purchase with a failure callback that shows the bad-connection
 * message. It then hides the gate and triggers the popup's Close animation.
 */
using UnityEngine;
using UnityEngine.UI;

public class IapManager : MonoBehaviour
{
    public Animator animator;
    public Text priceText;
    public GameObject badConnectionMessage;
    public GameObject IAPMessage;
    public GameObject inAppPopup;
    public AudioClip clickAudio;
    public IllustrationsSlider illustationSlider;

    public GameObject restorePurchase;

    [SerializeField]
    AgeVerification ageVerificationGate;

    private Canvas canvas;
	
    void Start()
    {
        ageVerificationGate.AddCorrectAgeObserver(InGamePurchaseAgeVerified);
        restorePurchase.SetActive(false);
    }

    public void OnShowPopup()
    {
        // Refreshes the localized price and registers Close, so a completed purchase closes the
        // popup; OnDestroy removes that observer.
        priceText.text = FullVersionIAP.Instance.GetLocalisedPrice();
        FullVersionIAP.Instance.AddPurchaseCompletedObserver(Close);
    }

    void OnDestroy()
    {
        FullVersionIAP.Instance.RemovePurchaseCompletedObserver(Close);
    }

    void OnEnable()
    {
        // Each time the popup is enabled, the bad-connection message is updated to match the
        // connection state.
        badConnectionMessage.SetActive(!FullVersionIAP.Instance.IsConnected());
    }

    public void Retry()
    {
        priceText.text = FullVersionIAP.Instance.GetLocalisedPrice();
        badConnectionMessage.SetActive(!FullVersionIAP.Instance.IsConnected());
    }

    public void TryAndBuy()
    {
        if (FullVersionIAP.Instance.IsConnected())
        {
            ageVerificationGate.gameObject.SetActive(true);
        }
        else
        {
            badConnectionMessage.SetActive(true);
            // Hides the please-wait canvas, as the purchase failure callback also does.
            FullVersionIAP.Instance.canvasPleaseWait.SetActive(false);
        }
    }

    private void FailureCallbackConnectionError()
    {
        badConnectionMessage.SetActive(true);
        FullVersionIAP.Instance.canvasPleaseWait.SetActive(false);
    }

    public void CloseButton()
    {
    }

    #region Animation Controls & Events

    public void Close()
    {
        animator.SetBool("IsOpen", false);
    }

    public void Reset()
    {
        this.gameObject.SetActive(false);
    }

    public void InGamePurchaseAgeVerified()
    {
        UnityEngine.Debug.Log("InGamePurchaseAgeVerified");
        FullVersionIAP.Instance.RequestToBuyFullVersion(FailureCallbackConnectionError);
        ageVerificationGate.gameObject.SetActive(false);
        animator.SetTrigger("Close");
    }
    #endregion

    #region FromAnimationFinish

    public void ShowInAppFromStandBy()
    {
    }

    #endregion

    public void RestorePurchase()
    {
        FullVersionIAP.Instance.RestorePurchases();
    }

    public void PlayClickSound()
    {
        SoundManager.Instance.PlaySound(clickAudio);
    }
}

/*
 * Runs the full-version purchase and restore through AppStore on a single persistent object
 * created on first use. A purchase first checks the connection and shows a please-wait canvas
 * until the store answers. On success, Unlock stores this device's hash under "IAP", saves it and
 * calls either the purchase observers or the restore observers. A failed purchase goes to the
 * caller's failure callback, while a failed restore shows canvasRestoreFailed when one is set.
 */
using System;
using UnityEngine;

/// <summary>
/// The full-version purchase through the app store. A completed purchase or restore stores
/// ComputeIAPHash() under PlayerPrefs "IAP", which the screens compare to unlock the paid modes,
/// and tells the observers.
/// </summary>
public class FullVersionIAP : MonoBehaviour
{
    public const string productId = "fullversion";

    public delegate void PurchaseCompleted();

    public GameObject canvasPleaseWait;
    public GameObject canvasRestoreFailed;

    private PurchaseCompleted purchaseCompletedObservers;
    private PurchaseCompleted restoreCompletedObservers;

    private static FullVersionIAP instance;

    public static FullVersionIAP Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject go = new GameObject("FullVersionIAP");
                // Keeps the store object and its observers alive across scene loads.
                DontDestroyOnLoad(go);
                instance = go.AddComponent<FullVersionIAP>();
            }
            return instance;
        }
    }

    void Awake()
    {
        // Replaces any canvas assigned in the inspector with a new hidden child canvas.
        canvasPleaseWait = new GameObject("CanvasPleaseWait", typeof(Canvas));
        canvasPleaseWait.transform.SetParent(transform);
        canvasPleaseWait.SetActive(false);
    }

    /// <summary>
    /// The value a purchase stores: the hash of this device and the product.
    /// </summary>
    public static string ComputeIAPHash()
    {
        // The device identifier ties the stored value to this device, so preferences copied from
        // another device do not unlock the modes.
        return MD5Hasher.Hash(SystemInfo.deviceUniqueIdentifier + productId);
    }

    public bool IsConnected()
    {
        return AppStore.connected;
    }

    public string GetLocalisedPrice()
    {
        return AppStore.LocalisedPrice(productId);
    }

    public void AddPurchaseCompletedObserver(PurchaseCompleted observer)
    {
        purchaseCompletedObservers += observer;
    }

    public void RemovePurchaseCompletedObserver(PurchaseCompleted observer)
    {
        purchaseCompletedObservers -= observer;
    }

    public void AddRestorePurchaseCompletedObserver(PurchaseCompleted observer)
    {
        restoreCompletedObservers += observer;
    }

    public void RemoveRestorePurchaseCompletedObserver(PurchaseCompleted observer)
    {
        restoreCompletedObservers -= observer;
    }

    public void RequestToBuyFullVersion(Action failureCallback)
    {
        if (!IsConnected())
        {
            // With no connection, the store is never called and the wait canvas is never shown.
            failureCallback();
            return;
        }
        canvasPleaseWait.SetActive(true);
        AppStore.Purchase(productId, success =>
        {
            // Hidden before either outcome, so a failed purchase does not leave the wait screen
            // up.
            canvasPleaseWait.SetActive(false);
            if (success)
            {
                Unlock(purchaseCompletedObservers);
            }
            else
            {
                failureCallback();
            }
        });
    }

    public void RestorePurchases()
    {
        AppStore.Restore(productId, success =>
        {
            if (success)
            {
                Unlock(restoreCompletedObservers);
            }
            else if (canvasRestoreFailed != null)
            {
                canvasRestoreFailed.SetActive(true);
            }
        });
    }

    private void Unlock(PurchaseCompleted observers)
    {
        PlayerPrefs.SetString("IAP", ComputeIAPHash());
        // Saving at once writes the unlock to disk instead of waiting for a normal quit.
        PlayerPrefs.Save();
        // The delegate is null when no observer was added.
        if (observers != null)
        {
            observers();
        }
    }
}

/*
 * Shows a Resources sprite whose path is the path field plus the current language, reloading and
 * resizing it whenever the language changes while the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class TranslatedImage : MonoBehaviour
{
    public string path;
    private Image _image;

    private void Start()
    {
        _image = GetComponent<Image>();
        UpdateImage();
    }

    private void OnEnable()
    {
        TranslationManager.Instance.AddLanguageChangedObserver(UpdateImage);
    }

    private void OnDisable()
    {
        TranslationManager.Instance.RemoveLanguageChangedObserver(UpdateImage);
    }

    private void UpdateImage()
    {
        _image.sprite = Resources.Load<Sprite>(this.path + AccountManager.Instance.Language());
        _image.SetNativeSize();
    }
}

/*
 * Loads the three logo images from Resources to match the current language, once in Start and
 * again whenever the translation manager reports a language change. When either the account or the
 * translation manager reports Chinese, the wheels and on-the-bus images use the English sprites
 * and only sing-and-play uses the Chinese one.
 */
using UnityEngine;
using UnityEngine.UI;

public class LogoChanger : MonoBehaviour
{
	/// <summary>
	/// Wheels logo image.
	/// </summary>
	public Image wheels;

	/// <summary>
	/// "On the bus" logo image.
	/// </summary>
	public Image onTheBus;

	/// <summary>
	/// "Sing and play" logo image.
	/// </summary>
	public Image singAndPlay;

	private void Start()
	{
		ChangeLogoWithLanguage();
	}

	private void OnEnable()
	{
		TranslationManager.Instance.AddLanguageChangedObserver(new TranslationManager.StatusUpdateLanguageChanged(ChangeLogoWithLanguage));
	}

	/// <summary>
	/// Changes the logo with language.
	/// </summary>
	private void ChangeLogoWithLanguage()
	{
		Debug.Log(AccountManager.Instance.Language());
		// Either source reporting Chinese is enough to take this branch.
		if (AccountManager.Instance.Language() == "zh" || TranslationManager.Instance.GetLanguageCode() == "zh")
		{
			wheels.sprite = Resources.Load<Sprite>("Homepage/Images/Logo_wheels_en");
			onTheBus.sprite = Resources.Load<Sprite>("Homepage/Images/Logo_onthebus_en");
			singAndPlay.sprite = Resources.Load<Sprite>("Homepage/Images/Logo_sing&play_zh");
		}
		else
		{

			// The path ends with the account's language code, so a code of fr loads
			// Logo_wheels_fr.
			wheels.sprite = Resources.Load<Sprite>("Homepage/Images/Logo_wheels_" + AccountManager.Instance.Language());
			onTheBus.sprite = Resources.Load<Sprite>("Homepage/Images/Logo_onthebus_" + AccountManager.Instance.Language());
			singAndPlay.sprite = Resources.Load<Sprite>("Homepage/Images/Logo_sing&play_" + AccountManager.Instance.Language());
		}

		// Resizes each image to its new sprite's own pixel size.
		wheels.SetNativeSize();
		onTheBus.SetNativeSize();
		singAndPlay.SetNativeSize();
	}

	private void OnDestroy()
	{
		TranslationManager.Instance.RemoveLanguageChangedObserver(new TranslationManager.StatusUpdateLanguageChanged(ChangeLogoWithLanguage));
	}
}

/*
 * Switches between the dashboard's content menus, keeping one visible at a time through
 * SetCurrentMenu, which hides the previous menu and shows the new one. The dashboard opens only
 * after the equation check succeeds. That success stops the song, counts and saves the visit, and
 * may show a first-visit tip or a rate-us popup. Back, also bound to Escape, closes practice mode
 * or the main menu, restarting the song after the main menu, and returns any other menu to the
 * main one.
 */
using UnityEngine;

public class DashboardController : MonoBehaviour {

    public MenuEquation menuEquation;
    public ContentMenuMain mainMenu;
    public ContentMenuLoginAndKids loginAndKidsMenu;

    public AudioClip clickAudio;

    public CurrentKidWidget currentKidWidget;

    public AbstractContentMenu practiceMenu;

    public UISlide specificContentSlider;

    public AudioSource song;

    /// <summary>
    /// Opening practice sets both flags together, and Back clears them together, which lets
    /// practice be opened again.
    /// </summary>
    private bool practiceModeIsOpened = false;

    private bool practiceOnlyMode = false;

    private AbstractContentMenu currentMenu;

    // Use this for initialization
    void Start () {
	}

    private void OnDestroy()
    {
    }

    // Update is called once per frame
    void Update () {
		if(Input.GetKeyDown(KeyCode.Escape))
        {
            Back();
        }
	}

    public void RequestToOpenDashboard()
    {
        // The dashboard only opens through the equation check's success callback; the song is
        // stopped there, so a failed check leaves it playing.
        menuEquation.Show(ShowDashboardOnEquationSuccess);
    }

    private void ShowDashboardOnEquationSuccess()
    {
        song.Stop();
        // This is read before the count is increased, so it is true only on the very first visit.
        bool isFirstTimeDisplayed = (AccountManager.Instance.user.nbTimesEnteredDashboard == 0);

        AccountManager.Instance.user.nbTimesEnteredDashboard++;
        AccountManager.Instance.SaveUserData();

        GoogleAnalyticsSingleton.Instance.LogScreen("Dashboard");
        SetCurrentMenu(mainMenu);

        // The account tip shows on a first visit without a connection. The rate-us popup shows
        // from the second visit on, until it has been seen.
        if (isFirstTimeDisplayed && !AccountManager.Instance.IsConnected())
        {
            mainMenu.ShowCreateAccountTipAfterDelay();
        }
        else if (!isFirstTimeDisplayed && !AccountManager.Instance.HasSeenRateUsPopup)
        {
            StartCoroutine(mainMenu.ShowRateUsPopupAfterDelay());
        }
    }

    public void OpenPracticeMenu()
    {
        if(!practiceModeIsOpened)
        {
            GoogleAnalyticsSingleton.Instance.LogScreen("PracticeMenu");
            SetCurrentMenu(practiceMenu);
            practiceOnlyMode = true;
            practiceModeIsOpened = true;
        }
    }

    public void OpenPracticeMenuInstant()
    {
        if (!practiceModeIsOpened)
        {
            GoogleAnalyticsSingleton.Instance.LogScreen("PracticeMenu");
            // A zero duration makes the slider appear at once; Back sets it to 1 when practice
            // closes.
            specificContentSlider.animationDurationIn = 0;
            SetCurrentMenu(practiceMenu);
            practiceOnlyMode = true;
            practiceModeIsOpened = true;
        }
    }

    public void ShowDashboardToConnect()
    {
        SetCurrentMenu(mainMenu);

        StartCoroutine(mainMenu.ChangeKidAfterDelay(1f));
    }

    public void SetCurrentMenu(AbstractContentMenu pNewMenu)
    {
        if(currentMenu != null)
        {
            currentMenu.SetVisibility(false);
        }

        if(pNewMenu != null)
        {
            pNewMenu.SetVisibility(true);
        }

        currentMenu = pNewMenu;
    }

    public void Back()
    {
        // Closing practice hides every menu and does not return to the main menu.
        if(practiceOnlyMode && currentMenu == practiceMenu)
        {
            specificContentSlider.animationDurationIn = 1;
            SetCurrentMenu(null);
            practiceModeIsOpened = false;
            practiceOnlyMode = false;
            currentKidWidget.Refresh();
        }

        if(currentMenu == mainMenu)
        {
            SetCurrentMenu(null);
            currentKidWidget.Refresh();
            song.Play();
        }
        else if(currentMenu != null)
        {
            SetCurrentMenu(mainMenu);
        }
    }

    public void PlayClickSound()
    {
        SoundManager.Instance.PlaySound(clickAudio);
    }
}

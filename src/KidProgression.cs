/*
 * Fills a panel with the current kid's progress in four activities and an overall total, shown as
 * bar widths and "n / total" labels. OnEnable and the kid-switching buttons call
 * UpdateKidProgression. It first resets the counters and bars, makes sure the kid has a license
 * number, then rebuilds the bars and the license animation from the kid's state. When the full
 * total is first reached by a connected account, the license is marked passed and the data is
 * saved and synced through RequestManager. DriverLicenseRequest sends the kid's figures as JSON
 * and reports the outcome in RequestCompleted.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using RestKit;

public class KidProgression : MonoBehaviour
{
    public Text emailAdress;
    public Text currentKidName;
    public Text currentKidDriverLicenseName;
    public Text currentKidDriverLicenseNumber;
    public Text currentKidOverallProgression;
    public Text currentKidPanelProgression;
    public Text currentKidTraficLightProgession;
    public Text currentKidCleanProgression;
    public Text currentKidRightPathProgression;

    public Image currentKidOverallProgressionBar;
    public Image currentKidPanelProgressionBar;
    public Image currentKidTraficLightProgessionBar;
    public Image currentKidCleanProgressionBar;
    public Image currentKidRightPathProgressionBar;

    public GameObject emailButton;
    public GameObject previousBtn;
    public GameObject nextBtn;

    /// <summary>
    /// Per-opening tallies, summed by UpdateProgressionBars; ResetAllBars zeroes them so values
    /// from the previous kid do not carry over.
    /// </summary>
    int currentOverallProgression = 0;
    int currentPanelsProgression = 0;
    int currentTraficLightsProgression = 0;
    int currentCleanProgression = 0;
    int currentRightPathProgression = 0;

    /// <summary>
    /// The per-activity totals add up to overallTotalProg (10+10+10+5 = 35). If any of them
    /// changes, overallTotalProg must change with it.
    /// </summary>
    int panelTotalProg = 10;
    int traficLightsTotalProg = 10;
    int cleanTotalProg = 10;
    int rightPathTotalProg = 5;
    int overallTotalProg = 35;

    //email
    public void DriverLicenseRequest()
    {
        //the email is retrieved from the account and not from the user entry
        RequestManager.Instance.RequestDriversLicense(
            CreateLicenseJSON(AccountManager.Instance.GetEmailAccount(), currentKidDriverLicenseName.text, currentKidDriverLicenseNumber.text, currentPanelsProgression, currentTraficLightsProgression, currentCleanProgression, currentRightPathProgression, currentOverallProgression, AccountManager.Instance.Language()),
            RequestCompleted
        );
    }

    /// <summary>
    /// Moves forward through non-deleted kids and wraps to the first. When the current kid is not
    /// in that list (index -1), it moves to index 0. Requires at least one non-deleted kid.
    /// </summary>
    public void NextKid()
    {
        int kidsCount = AccountManager.Instance.ListKids(false).Count;
        int currentKidIndex = GetCurrentKidIndex();

        //Correct index exceeded
        if((currentKidIndex+1) < kidsCount)
            AccountManager.Instance.CurrentKid = AccountManager.Instance.ListKids(false)[currentKidIndex + 1];
        else
            AccountManager.Instance.CurrentKid = AccountManager.Instance.ListKids(false)[0];

        UpdateKidProgression();

    }

    /// <summary>
    /// Moves back and wraps to the last kid. An index of -1 also lands on the last kid.
    /// </summary>
    public void PreviousKid()
    {

        int kidsCount = AccountManager.Instance.ListKids(false).Count;
        int currentKidIndex = GetCurrentKidIndex();

        //Correct index exceeded
        if((currentKidIndex-1) > -1)
            AccountManager.Instance.CurrentKid = AccountManager.Instance.ListKids(false)[currentKidIndex - 1];
        else
            AccountManager.Instance.CurrentKid = AccountManager.Instance.ListKids(false)[kidsCount-1];
        

        UpdateKidProgression();
    }

    /// <summary>
    /// Matches by first name, so with duplicate names the last match wins. Returns -1 when the
    /// current kid is absent.
    /// </summary>
    private int GetCurrentKidIndex()
    {
        int currentIndex = -1;
        for (int i = 0; i < AccountManager.Instance.ListKids(false).Count; i++)
        {
            if(AccountManager.Instance.ListKids(false)[i].firstname == AccountManager.Instance.CurrentKid.firstname)
            {
                currentIndex = i;
            }
        }
        return currentIndex;
    }


    //on user panel open, update the progression based on current kid
    void OnEnable()
    {
        UpdateKidProgression();
    }

    /// <summary>
    /// Resetting must come first, because UpdateProgressionBars only redraws activities with a
    /// positive score and accumulates the overall total with +=.
    /// </summary>
    void UpdateKidProgression()
    {
        ResetAllBars();

        currentKidName.text = AccountManager.Instance.CurrentKid.firstname;
        currentKidDriverLicenseName.text = AccountManager.Instance.CurrentKid.firstname;

        //To ensure the user has a license number - generated. If not, generate one and save it in userData
        if (AccountManager.Instance.CurrentKid.state.CurrentKidLicenseNumber == string.Empty)
        {
            GenerateRandomLicenseNumber();
        }
        currentKidDriverLicenseNumber.text = AccountManager.Instance.CurrentKid.state.CurrentKidLicenseNumber;

        UpdateProgressionBars();
    }

    /// <summary>
    /// Builds three groups of three random digits separated by spaces, for example "482 019 337".
    /// Range's upper bound is exclusive for ints, so each digit is 0 to 9.
    /// </summary>
    private void GenerateRandomLicenseNumber()
    {
        string licenseNumber = string.Empty;
        for(int i=0; i<3; i++)
        {
            int num_1 = UnityEngine.Random.Range(0, 10);
            int num_2 = UnityEngine.Random.Range(0, 10);
            int num_3 = UnityEngine.Random.Range(0, 10);

            licenseNumber += (num_1.ToString() + num_2.ToString() + num_3.ToString());

            if (i < 2)
                licenseNumber += " ";
        }

        AccountManager.Instance.CurrentKid.state.CurrentKidLicenseNumber = licenseNumber;
        AccountManager.Instance.SaveUserData();
    }

    /// <summary>
    /// Each positive activity score updates its bar and is added to the overall tally, so the
    /// overall total reaches 35 only when the four scores sum to it. The license branch runs only
    /// for a connected account. The first time the totals match, the passed animation plays and the
    /// flag is saved. Later openings just hold the passed state.
    /// </summary>
    void UpdateProgressionBars()
    {

        KidState state = AccountManager.Instance.CurrentKid.state;

        //panel bar
        if (state.currentKidPanelProgression > 0)
        {
            currentPanelsProgression = state.currentKidPanelProgression;
            currentOverallProgression += currentPanelsProgression;
            SetProgBars(currentKidPanelProgressionBar, panelTotalProg, currentPanelsProgression, currentKidPanelProgression);
        }



        //Trafic bar
        if (state.currentKidTraficLightsProgression > 0)
        {
            currentTraficLightsProgression = state.currentKidTraficLightsProgression;
            currentOverallProgression += currentTraficLightsProgression;
            SetProgBars(currentKidTraficLightProgessionBar, traficLightsTotalProg, currentTraficLightsProgression, currentKidTraficLightProgession);
        }



        //clean bar
        if (state.currentKidCleanBus > 0)
        {
            currentCleanProgression = state.currentKidCleanBus;
            currentOverallProgression += currentCleanProgression;
            SetProgBars(currentKidCleanProgressionBar, cleanTotalProg, currentCleanProgression, currentKidCleanProgression);
        }



        //right path bar
        if (state.currentKidRightPath > 0)
        {
            currentRightPathProgression = state.currentKidRightPath;
            currentOverallProgression += currentRightPathProgression;
            SetProgBars(currentKidRightPathProgressionBar, rightPathTotalProg, currentRightPathProgression, currentKidRightPathProgression);
        }

        //overall
        if (currentOverallProgression > 0)
        {
            SetProgBars(currentKidOverallProgressionBar, overallTotalProg, currentOverallProgression, currentKidOverallProgression);
        }

        Debug.Log(currentOverallProgression);
        Debug.Log(AccountManager.Instance.CurrentKid.state.hasPassedLicense);

        //To know if the kid has completed all tasks and has a license
        if (AccountManager.Instance.IsConnected())
        {
            emailButton.transform.GetComponentInChildren<Image>().enabled = true;
            emailButton.transform.GetComponentInChildren<Text>().enabled = true;
            if (currentOverallProgression == overallTotalProg && !AccountManager.Instance.CurrentKid.state.hasPassedLicense)
            {
                Debug.Log("License Passed");
                gameObject.GetComponentInChildren<Animator>().SetTrigger("LicensePassed");
                // state is the current kid's state object, so setting the flag here changes the
                // data that SaveKidData persists.
                state.hasPassedLicense = true;
                SaveKidData();
            }
            else if (AccountManager.Instance.CurrentKid.state.hasPassedLicense)
            {
                gameObject.GetComponentInChildren<Animator>().SetBool("IsLicensePassed",true);
            }
            else if (currentOverallProgression < overallTotalProg && !AccountManager.Instance.CurrentKid.state.hasPassedLicense)
            {
                gameObject.GetComponentInChildren<Animator>().SetBool("IsLicensePassed",false);
                gameObject.GetComponentInChildren<Animator>().SetTrigger("NotPassed");
            }
            previousBtn.SetActive(true);
            nextBtn.SetActive(true);
        }
        else
        {
            previousBtn.SetActive(false);
            nextBtn.SetActive(false);
            emailButton.transform.GetComponentInChildren<Image>().enabled = false;
            emailButton.transform.GetComponentInChildren<Text>().enabled = false;
            gameObject.GetComponentInChildren<Animator>().SetBool("IsLicensePassed", false);
            gameObject.GetComponentInChildren<Animator>().SetTrigger("NotPassed");
        }

    }

    /// <summary>
    /// Zero scores are never drawn by SetProgBars, so this reset is what they show: a 64 by 64 bar
    /// and a "0 / total" label.
    /// </summary>
    void ResetAllBars()
    {

        currentOverallProgression = 0;
        currentPanelsProgression = 0;
        currentTraficLightsProgression = 0;
        currentCleanProgression = 0;
        currentRightPathProgression = 0;

        currentKidPanelProgressionBar.rectTransform.sizeDelta = new Vector2(64f, 64f);
        currentKidTraficLightProgessionBar.rectTransform.sizeDelta = new Vector2(64f, 64f);
        currentKidCleanProgressionBar.rectTransform.sizeDelta = new Vector2(64f, 64f);
        currentKidRightPathProgressionBar.rectTransform.sizeDelta = new Vector2(64f, 64f);
        currentKidOverallProgressionBar.rectTransform.sizeDelta = new Vector2(64f, 64f);

        //text
        currentKidPanelProgression.text = "0 / " + panelTotalProg;
        currentKidTraficLightProgession.text = "0 / " + traficLightsTotalProg;
        currentKidCleanProgression.text = "0 / " + cleanTotalProg;
        currentKidRightPathProgression.text = "0 / " + rightPathTotalProg;
        currentKidOverallProgression.text = "0 / " + overallTotalProg;
    }

    /// <summary>
    /// Width per point uses integer division of 625 by the total before scaling. A total of 10
    /// gives 62 per point (620 when full), 35 gives 17 (595 when full) and 5 gives 125 (625).
    /// Height is kept.
    /// </summary>
    void SetProgBars(Image currentBar, int currentTotalProg, int currentProgression, Text currentBarText)
    {
        float currentBarDeltaY = currentBar.GetComponent<RectTransform>().sizeDelta.y;
        Vector2 completedBarDetla = new Vector2((float)(625 / currentTotalProg) * currentProgression, currentBarDeltaY);

        currentBar.GetComponent<RectTransform>().sizeDelta = completedBarDetla;
        currentBarText.text = currentProgression + " / " + currentTotalProg;
    }

    /// <summary>
    /// The token comes from the account, not from the caller.
    /// </summary>
    string CreateLicenseJSON(string email,string kidName, string driverLicenseNumber, int panelProgression, int traficLightProgression, int cleanProgression, int rightPathProgression, int overallProgression, string lang)
    {
        string token = AccountManager.Instance.TokenAccount();
        string jsonParam = EncodeJSON.CreateParam_DriverLicense(token, email, kidName, driverLicenseNumber, panelProgression, traficLightProgression, cleanProgression, rightPathProgression, overallProgression, lang);
        return jsonParam;
    }

    //Requests
    public void RequestCompleted(ResponseRequest response)
    {
        Debug.Log("Request Completed.");
        if (!response.SuccessRequest())
        {
            try
            {
                CheckErrorResponse.CheckUnauthorizedException(response.Error());
            }
            catch (UnauthorizedAccessException ex)
            {
                Debug.Log("Feedback: ScriptConnectWithEmail => Enter : " + ex.Message());
            }
        }
        else 
        {
            var type = response.TypeTask();

            Debug.Log("Request Succeeded.");
            Debug.Log(response.Response());
        }
    }

    IEnumerator SuccessRoutine()
    {
        emailAdress.text = string.Empty;
        yield return new WaitForSeconds(0.3f);
    }

    
    /// <summary>
    /// forceUserUpdate makes the next UpdateUserData accept incoming data without comparing dates,
    /// and the update flag marks the kid for sending in the chained request.
    /// </summary>
    void SaveKidData()
    {
        AccountManager.Instance.forceUserUpdate = true;
        AccountManager.Instance.CurrentKid.FlagUpdate = KidFlagUpdate.STATE_UPDATE;
        AccountManager.Instance.SaveUserData();
        RequestManager.Instance.RequestChain(null, RequestChainType.ChainAndFetch);
    }
}

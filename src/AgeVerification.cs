using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The grown-up gate before a purchase: the player types a year of birth on the keypad. Only an
/// age from 18 to 100 calls the observers; any other answer clears the entry and closes the gate.
/// </summary>
public class AgeVerification : MonoBehaviour
{
    public delegate void CorrectAge();

    public Text answerText;

    private CorrectAge correctAgeObservers;
    private string answer = string.Empty;

    public void AddCorrectAgeObserver(CorrectAge observer)
    {
        correctAgeObservers += observer;
    }

    void OnEnable()
    {
        answer = string.Empty;
        answerText.text = answer;
    }

    public void AddDigit(int digit)
    {
        if (answer.Length < 4)
        {
            answer += digit;
            answerText.text = answer;
        }
    }

    public void Validate()
    {
        int year;
        int age = int.TryParse(answer, out year) ? System.DateTime.Now.Year - year : -1;
        answer = string.Empty;
        answerText.text = answer;
        if (age >= 18 && age <= 100)
        {
            if (correctAgeObservers != null)
            {
                correctAgeObservers();
            }
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A grown-up gate answered on a number keypad (AgeVerification, MenuEquation): the digits typed
/// show in answerText, and the entry starts empty each time the gate opens.
/// </summary>
public abstract class KeypadGate : MonoBehaviour
{
    public Text answerText;

    private string answer = string.Empty;

    void OnEnable()
    {
        SetAnswer(string.Empty);
    }

    public void AddDigit(int digit)
    {
        if (answer.Length < 4)
        {
            SetAnswer(answer + digit);
        }
    }

    /// <summary>
    /// Returns the number typed, or -1 when nothing was typed, and clears the entry.
    /// </summary>
    protected int TakeAnswer()
    {
        int value;
        if (!int.TryParse(answer, out value))
        {
            value = -1;
        }
        SetAnswer(string.Empty);
        return value;
    }

    private void SetAnswer(string text)
    {
        answer = text;
        answerText.text = text;
    }
}

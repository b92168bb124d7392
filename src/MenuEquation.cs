using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The grown-up gate before the parents' dashboard: a multiplication of two numbers from 4 to 9,
/// answered on the keypad. A young child can neither read nor guess its two-digit product. Only
/// the right product closes the gate and calls back; a wrong one clears the entry and closes the
/// gate without calling back.
/// </summary>
public class MenuEquation : KeypadGate
{
    public Text questionText;

    private int expectedAnswer;
    private Action onSuccess;

    public void Show(Action callback)
    {
        onSuccess = callback;
        int a = UnityEngine.Random.Range(4, 10);
        int b = UnityEngine.Random.Range(4, 10);
        expectedAnswer = a * b;
        questionText.text = a + " x " + b + " = ?";
        // Reopened while still shown, the entry is cleared as OnEnable would.
        gameObject.SetActive(false);
        gameObject.SetActive(true);
    }

    public void Validate()
    {
        bool right = TakeAnswer() == expectedAnswer;
        gameObject.SetActive(false);
        if (right && onSuccess != null)
        {
            Action callback = onSuccess;
            onSuccess = null;
            callback();
        }
    }
}

/// <summary>
/// The grown-up gate before a purchase: the player types a year of birth on the keypad. Only an
/// age from 18 to 100 calls the observers; any other answer clears the entry and closes the gate.
/// </summary>
public class AgeVerification : KeypadGate
{
    public delegate void CorrectAge();

    private CorrectAge correctAgeObservers;

    public void AddCorrectAgeObserver(CorrectAge observer)
    {
        correctAgeObservers += observer;
    }

    public void Validate()
    {
        int year = TakeAnswer();
        int age = year >= 0 ? System.DateTime.Now.Year - year : -1;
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

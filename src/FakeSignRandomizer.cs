using UnityEngine;

public class FakeSignRandomizer : MonoBehaviour
{
    public GameObject[] signs;

    // Start is called before the first frame update
    void Start()
    {
        // 10% shows the first sign, 10% the second, and 80% shows none.
        int randomNum = Random.Range(0, 100);

        if (randomNum < 10)
        {
            signs[0].SetActive(true);
        }
        else if (randomNum >= 10 && randomNum < 20)
        {
            signs[1].SetActive(true);
        }
    }
}

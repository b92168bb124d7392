/*
 * Makes the birds in a tree fly off when it is tapped and brings them back three seconds later.
 * OnClicked logs the tap, disables the collider, sends each bird to the positions entry with its
 * index and starts ResetBirdsInTrees, which restores the saved local positions and enables the
 * collider again.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

// This class is in charge of the bird animation in the tree. It makes the birds to fly away. 
public class TreeBirds : MultiTouchButton
{
    public GameObject[] birds;
    public Transform[] positions;
    /// <summary>
    /// Fixed size: room for three birds, by index.
    /// </summary>
    private Vector3[] initialBirdsPositions = new Vector3[3];
    string currentSceneName = string.Empty;
    void Start()
    {
        currentSceneName = SceneManager.GetActiveScene().name;
    }

    protected override void OnClicked()
    {
        base.OnClicked();
        GoogleAnalyticsSingleton.Instance.LogEvent(currentSceneName, "Tree birds", string.Empty);
        // Blocks taps until the reset, so saved positions are not overwritten mid-flight.
        gameObject.GetComponent<BoxCollider2D>().enabled = false;
        iTween.PunchScale(gameObject, new Vector3(0.05f, 0.05f, 0.05f), 0.5f);
        SoundManager.Instance.PlaySound("sfx/birds-flying", 0.2f);
        for (int i = 0; i < birds.Length; i++)
        {
            // Saved as local positions, while the flight targets world positions.
            initialBirdsPositions[i] = birds[i].transform.localPosition;
            iTween.MoveTo(birds[i], iTween.Hash("position", positions[i].position, "time", 1f, "easetype", iTween.EaseType.linear));
        }
        StartCoroutine(ResetBirdsInTrees());
    }

    IEnumerator ResetBirdsInTrees()
    {
        // The 3 s wait outlasts the 1 s flight.
        yield return Yielders.Get(3f);
        for (int i = 0; i < birds.Length; i++)
        { 
            birds[i].transform.localPosition = initialBirdsPositions[i];
        }
        gameObject.GetComponent<BoxCollider2D>().enabled = true;
    }
}

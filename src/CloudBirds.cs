using UnityEngine;
using System.Collections;

public class CloudBirds : MonoBehaviour
{
	public SpriteRenderer cloudRenderer;
	public Sprite[] sprites;
	public GameObject[] birds;
	public Transform[] positions;

	/// <summary>
	/// Fixed at 3 entries, so birds must not have more than three elements. positions must have at
	/// least as many entries as birds.
	/// </summary>
	private Vector3[] initialBirdsPositions = new Vector3[3];

	void Start()
	{
		cloudRenderer.sprite = sprites[Random.Range(0, sprites.Length)];
	}

	void OnTriggerEnter2D(Collider2D other)
	{
		// Disabling the collider prevents new touches from restarting the flight until the birds
		// have been reset.
		gameObject.GetComponent<BoxCollider2D>().enabled = false;

		iTween.PunchScale(gameObject, new Vector3(0.05f, 0.05f, 0.05f), 0.5f);

		SoundManager.Instance.PlaySound("sfx/birds-flying", 0.2f);

		for (int i = 0; i < birds.Length; i++)
		{
			// Local positions are stored so the birds return to the cloud even if the cloud has
			// moved.
			initialBirdsPositions[i] = birds[i].transform.localPosition;
			iTween.MoveTo(birds[i], 
				iTween.Hash("position", positions[i].position, "time", 5f, "easetype", iTween.EaseType.linear));
		}

		StartCoroutine(ResetBirdsInTrees());
	}

	IEnumerator ResetBirdsInTrees()
	{
		// The reset happens at 3 s, before the 5 s flight ends, so the birds snap back partway
		// through the flight; the flight is stopped first so it does not carry them on.
		yield return Yielders.Get(3f);

		for (int i = 0; i < birds.Length; i++)
		{
			iTween.Stop(birds[i]);
			birds[i].transform.localPosition = initialBirdsPositions[i];
		}

		gameObject.GetComponent<BoxCollider2D>().enabled = true;
	}
}

using UnityEngine;

public class PedEventRandomizer : MonoBehaviour
{
	/// <summary>
	/// The animals event.
	/// </summary>
	public GameObject animalsEvent;

	/// <summary>
	/// The kid event.
	/// </summary>
	public GameObject kidEvent;

	/// <summary>
	/// The green light event.
	/// </summary>
	public GameObject greenLightEvent;

	private void Awake()
	{
		// Gives 0 to 99: 33% animals, 33% child pickup, 34% green light; the upper bound 100 is
		// never reached.
		int index = Random.Range(0, 100);

		// Level 1 always gets the green light event.
		if (ClassroomAvatarSave.Instance.levelToLoad == 1)
			index = 75;

		if (index < 33)
		{
			animalsEvent.SetActive(true);
			GetComponent<FPSBusTile>().hasEvent = true;
		}
		else if (index >= 33 && index < 66)
		{
			kidEvent.SetActive(true);
			// The child manager starts disabled, so its Start picks skins only on tiles with a
			// child event.
			GetComponent<PedCrossingTileChildManager>().enabled = true;
			GetComponent<FPSBusTile>().hasEvent = true;
		}
		else if (index >= 66 && index <= 100)
		{
			// Green light tiles do not set hasEvent.
			greenLightEvent.SetActive(true);
		}
	}
}

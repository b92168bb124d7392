/*
 * Switches between the light room and scanner room cameras as the manager's static scene events
 * fire. Scenes 0 and 1 show the light room, scenes 2 and 3 show the scanner room, and any other
 * index shows neither; scene end turns both off.
 */
using UnityEngine;

namespace NurseryRhymes
{
	public class HeadNShouldersManager : MonoBehaviour
	{
		public GameObject LightRoomCamera;

		public GameObject ScannerRoomCamera;

		private bool isLastScene;

		private NurseryRhymesManager nurseryManagerRef;

		private void Awake()
		{
			nurseryManagerRef = GetComponent<NurseryRhymesManager>();
			nurseryManagerRef.IsSpectatorMode = PlayerPrefs.GetString("WheelsOnTheBus.catalogueAction", "Spectator") == "Spectator";
			nurseryManagerRef.IsSpectatorMode = true;
		}

		private void OnEnable()
		{
			NurseryRhymesManager.onSceneStart += OnSceneStart;
			NurseryRhymesManager.onSceneEnd += OnSceneEnd;
		}

		/// <summary>
		/// The events are static, so they would keep calling this component after it is disabled
		/// unless the handlers are removed here.
		/// </summary>
		private void OnDisable()
		{
			NurseryRhymesManager.onSceneStart -= OnSceneStart;
			NurseryRhymesManager.onSceneEnd -= OnSceneEnd;
		}

		public void OnSceneStart(int index)
		{
			LightRoomCamera.SetActive(index == 0 || index == 1);
			ScannerRoomCamera.SetActive(index == 2 || index == 3);
		}

		public void OnSceneEnd()
		{
			LightRoomCamera.SetActive(false);
			ScannerRoomCamera.SetActive(false);
		}
	}
}

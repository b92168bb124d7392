/*
 * Switches the Wheels on the Bus rhyme between outside and inside views as NurseryRhymesManager
 * raises its scene start and end events. OnSceneStart picks the active scene, camera and Mover
 * speed from the scene index; OnSceneEnd hides the inside views and stops and resets every Mover.
 * Awake fills the Mover list and sets spectator mode before OnEnable subscribes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NurseryRhymes
{
    public class WheelsOnTheBusManager : MonoBehaviour
    {
        public GameObject OutsideBusScene;
        public GameObject InsideBusScene;
        public GameObject BusDriverSeatCamera;
        public GameObject BusCorridorCamera;
        public GameObject SideScrollCamera;

        private bool isLastScene;
        private NurseryRhymesManager nurseryManagerRef;
        private List<Mover> MoverList = new List<Mover>();

        private void Awake()
        {
            nurseryManagerRef = GetComponent<NurseryRhymesManager>();
            // Spectator mode is on when the pref is missing, since the default is "Spectator", or
            // when it holds that value.
            nurseryManagerRef.IsSpectatorMode = PlayerPrefs.GetString("WheelsOnTheBus.catalogueAction", "Spectator") == "Spectator";
            // Passing true includes inactive children, so Movers in a hidden scene are reset too.
            MoverList.AddRange(GetComponentsInChildren<Mover>(true));
        }

        private void OnEnable()
        {
            // These events are static; removing the handlers in OnDisable stops them reaching a
            // disabled or destroyed manager.
            NurseryRhymesManager.onSceneStart += OnSceneStart;
            NurseryRhymesManager.onSceneEnd += OnSceneEnd;
        }

        private void OnDisable()
        {
            NurseryRhymesManager.onSceneStart -= OnSceneStart;
            NurseryRhymesManager.onSceneEnd -= OnSceneEnd;
        }

        public void OnSceneStart(int index)
        {
            // Scenes 0, 2 and 5 are outside with the side-scroll camera; 1, 3 and 4 are inside.
            // For index 3, only InsideBusScene and BusCorridorCamera end up active.
            OutsideBusScene.SetActive(index == 0 || index == 2 || index == 5);
            InsideBusScene.SetActive(index == 1 || index == 3 || index == 4);
            SideScrollCamera.SetActive(index == 0 || index == 2 || index == 5);
            BusDriverSeatCamera.SetActive(index == 1 || index == 4);
            BusCorridorCamera.SetActive(index == 3);

            // Make sure that any kind of audioGameObject (airplane tunnel, etc) is destroyed.
            for (int i = 0; i < SoundManager.Instance.LastOneShotAudioGameObjectList.Count; i++)
            {
                Destroy(SoundManager.Instance.LastOneShotAudioGameObjectList[i]);
            }
            // Called after the camera switch above.
            SoundManager.Instance.RefreshCamera();
            if (index == 5)
            {
                // Nothing here clears this flag, so after scene 5 ends OutsideBusScene stays
                // visible.
                isLastScene = true;
            }
            // Movers run at normal speed in scenes 0, 1 and 3 and are frozen in 2, 4 and 5.
            if (index == 0 || index == 1 || index == 3)
            {
                Mover.SpeedMultiplier = 1f;
            }
            else
            {
                Mover.SpeedMultiplier = 0f;
            }
        }

        public void OnSceneEnd()
        {
            InsideBusScene.SetActive(false);
            BusDriverSeatCamera.SetActive(false);
            BusCorridorCamera.SetActive(false);
            Mover.SpeedMultiplier = 0;
            foreach (Mover m in MoverList)
            {
                m.ResetPosition();
            }

            if (!isLastScene)
            {
                OutsideBusScene.SetActive(false);
            }
        }
    }
}

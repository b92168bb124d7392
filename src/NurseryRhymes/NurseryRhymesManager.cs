/*
 * Drives a nursery rhyme as a series of scenes, each sung in two lyric clips on two alternating
 * audio sources. PlayPartOne plays the first clip. In spectator mode PlayPartTwo follows directly;
 * otherwise a loop clip plays until RegisterAction counts the scene's needed actions, and Update
 * then hands over to part two near the end of a loop pass. Animation events and the per-scene
 * UnityEvents in sceneList move each scene through intro, loop, action and outro. The static
 * onSceneStart and onSceneEnd events tell other components which scene is active.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NurseryRhymes
{
	public class NurseryRhymesManager : MonoBehaviour
	{
		[Header("Nursery Rhyme Name")]
		public string currentNurseryRhyme;

		[Header("Languages List")]
		public List<NurseryLanguage> languagesList = new List<NurseryLanguage>();

		[Header("Nursery Rhyme Scene List")]
		public List<Scene> sceneList = new List<Scene>();

		public GameObject uiEndGame;

		public delegate void OnSceneStart(int index);

		public delegate void OnSceneEnd();

		public float endGameDelay;

		public float outroDelay;

		/// <summary>
		/// The highest c index that PlayPartTwo will preload; it stops loading clips once
		/// lyricsIndex reaches this value.
		/// </summary>
		public int lastAudioClipNumber;

		public AudioClip loopClip;

		public AudioSource lyricsAudioSourceOne;

		public AudioSource lyricsAudioSourceTwo;

		public Image languagesButton;

		public Image languagesButtonBackground;

		public GameObject currentObject;

		public WheelsOnTheBusUIProgression uiProgRef;

		public NurseryLyricsTimeStamps lyricsTimeStamps;

		public SceneLoader sceneLoaderRef;

		/// <summary>
		/// Index of the next lyric clip. Clips load from Resources at currentNurseryRhyme +
		/// "Audio/" + language + "/c" + index, so a rhyme Bus in en at index 2 loads
		/// BusAudio/en/c2.
		/// </summary>
		private int lyricsIndex;

		private int SceneIndex;

		private int languagesListIndex;

		private int currentActionCount;

		private bool spectatorMode;

		private bool isLyricsPlaying;

		private bool isSongOver;

		private bool isInLoop;

		/// <summary>
		/// Set by PlayOutro in interactive play; AnimationEvent_TriggerEndActions waits for it, and
		/// InitScene clears it.
		/// </summary>
		private bool isNeededActionCompleted;

		private bool isTutorial;

		private string currentLyricsLanguage = string.Empty;

		private bool isIntro = true;

		/// <summary>
		/// Stays true until an action is registered in the current five-second window; Update
		/// starts the tutorial only if a whole window passes with it still true.
		/// </summary>
		private bool isInactive = true;

		private float currentTime;

		private float tutorialTimer = 5f;

		private Animator animator;

		private int numberOfLyrics;

		public static event OnSceneStart onSceneStart;

		public static event OnSceneEnd onSceneEnd;

		public bool IsSpectatorMode
		{
			get
			{
				return spectatorMode;
			}
			set
			{
				spectatorMode = value;
			}
		}

		public bool GetLyricsPlaying
		{
			get
			{
				return isLyricsPlaying;
			}
		}

		private void Start()
		{
			ClassroomAvatarSave.Instance.isCalterelBus = false;
			animator = GetComponent<Animator>();
			lyricsTimeStamps.LoadTimeStamps(AccountManager.Instance.Language());
			spectatorMode = ClassroomAvatarSave.Instance.isSpectatorMode;
			if (spectatorMode)
			{
				GoogleAnalyticsSingleton.Instance.LogScreen("Wheels on the bus " + currentNurseryRhyme + " Spectator");
				uiProgRef.gameObject.SetActive(false);
			}
			else
			{
				GoogleAnalyticsSingleton.Instance.LogScreen("Wheels on the bus " + currentNurseryRhyme + " Interactive");
				languagesButtonBackground.transform.parent.gameObject.SetActive(false);
			}
			ChangeLanguageButtonForCurrentLanguage();
			DisableInteractionsColliders();
			lyricsAudioSourceOne.clip = Resources.Load(currentNurseryRhyme + "Audio/" + lyricsTimeStamps.currentLanguage + "/c" + lyricsIndex) as AudioClip;
			InitScene(SceneIndex);
		}

		private void Update()
		{
			if (Input.GetKeyDown(KeyCode.A))
			{
				EndScene();
			}
			// Once the needed actions are done, waits until the loop clip is more than 98% through
			// (past 4.9 s of a 5 s clip) so that part two starts at the end of a loop pass.
			if (isInLoop && isSongOver)
			{
				float value = Mathf.Clamp01(base.GetComponent<AudioSource>().time / base.GetComponent<AudioSource>().clip.length);
				if (value > 0.98f)
				{
					isSongOver = false;
					isInLoop = false;
					StartCoroutine(PlayPartTwo());
					base.GetComponent<AudioSource>().loop = false;
					base.GetComponent<AudioSource>().Stop();
				}
			}
			else if (isInLoop && !isSongOver)
			{
				if (IsLyricsPlaying)
				{
					IsLyricsPlaying = false;
				}
				// Counts down 5 s. A window with no action starts the tutorial, while a window
				// with an action just restarts the count; the countdown resumes once
				// SetObjectOnClick clears isTutorial.
				if (!isTutorial)
				{
					tutorialTimer -= Time.deltaTime;
					if (tutorialTimer < 0f)
					{
						if (isInactive)
						{
							isTutorial = true;
							tutorialTimer = 5f;
							OnStartTuto();
						}
						else
						{
							isInactive = true;
							tutorialTimer = 5f;
						}
					}
				}
			}
		}

		private IEnumerator PlayPartOne()
		{
			PlayLyricsParts(lyricsAudioSourceOne);
			lyricsIndex++;
			// Preloads the following clip into the second source while the first plays, so scene k
			// uses c(2k) then c(2k+1): index 0 plays c0 and loads c1, and PlayPartTwo then loads
			// c2.
			lyricsAudioSourceTwo.clip = Resources.Load(currentNurseryRhyme + "Audio/" + currentLyricsLanguage + "/c" + lyricsIndex) as AudioClip;
			float delay = lyricsAudioSourceOne.clip.length - lyricsAudioSourceOne.time;
			yield return new WaitForSecondsRealtime(delay);
			if (spectatorMode)
			{
				isSongOver = true;
			}
			if (isSongOver)
			{
				if (GetComponent<AudioSource>().isPlaying)
				{
					GetComponent<AudioSource>().Stop();
				}
				isSongOver = false;
				isInLoop = false;
				StartCoroutine(PlayPartTwo());
			}
			else
			{
				// Interactive play loops the background clip until RegisterAction sets isSongOver
				// and Update starts part two.
				GetComponent<AudioSource>().clip = loopClip;
				GetComponent<AudioSource>().loop = true;
				GetComponent<AudioSource>().Play();
				isInLoop = true;
			}
			isIntro = false;
		}

		private IEnumerator PlayPartTwo()
		{
			PlayLyricsParts(lyricsAudioSourceTwo);
			if (lyricsIndex < lastAudioClipNumber)
			{
				lyricsIndex++;
				lyricsAudioSourceOne.clip = Resources.Load(currentNurseryRhyme + "Audio/" + currentLyricsLanguage + "/c" + lyricsIndex) as AudioClip;
			}
			if (!spectatorMode)
			{
				// The outro starts outroDelay seconds after part two begins, while the lyrics text
				// is hidden only once the part two clip has finished.
				StartCoroutine(PlayOutro(outroDelay));
				yield return new WaitForSecondsRealtime(lyricsAudioSourceTwo.clip.length - lyricsAudioSourceTwo.time);
				lyricsTimeStamps.GetComponent<TMP_Text>().alpha = 0f;
			}
		}

		public bool IsLyricsPlaying
		{
			get
			{
				return isLyricsPlaying;
			}
			set
			{
				isLyricsPlaying = value;
			}
		}

		private void PlayLyricsParts(AudioSource currentAudioSource)
		{
			IsLyricsPlaying = true;
			lyricsTimeStamps.lyrics = currentAudioSource;
			currentAudioSource.Play();
		}

		private void InitScene(int index)
		{
			// Invoking a static event with no subscribers throws NullReferenceException, so a
			// listener such as HeadNShouldersManager must be enabled before this runs.
			NurseryRhymesManager.onSceneStart(index);
			Debug.Log(lyricsIndex);
			StartCoroutine("PlayPartOne");
			animator.SetInteger("SceneIndex", SceneIndex);
			animator.SetTrigger("TriggerScene");
			OnStartIntro();
			SetCompletionStars();
			isNeededActionCompleted = false;
		}

		public void RegisterAction()
		{
			// Calls beyond the scene's actionNumberToComplete are ignored; with 3 needed, the
			// third call sets isSongOver so Update moves on to part two.
			if (currentActionCount < sceneList[SceneIndex].actionNumberToComplete)
			{
				currentActionCount++;
				isInactive = false;
				uiProgRef.TurnOnStar(Input.mousePosition);
				if (currentActionCount >= sceneList[SceneIndex].actionNumberToComplete)
				{
					lyricsTimeStamps.isAlreadyZeroAlpha = true;
					isSongOver = true;
				}
			}
		}

		public void SetCompletionStars()
		{
			uiProgRef.starCount = sceneList[SceneIndex].actionNumberToComplete;
			StartCoroutine(uiProgRef.Init());
		}

		public void SetObjectOnClick(GameObject clickedObject)
		{
			currentObject = clickedObject;
			if (!spectatorMode)
			{
				GoogleAnalyticsSingleton.Instance.LogEvent("WheelsOnTheBusClickedObject", currentObject.name, string.Empty);
			}
			if (isTutorial)
			{
				isTutorial = false;
			}
		}

		private void EndScene()
		{
			// HeadNShouldersManager turns both cameras off here, before InitScene can turn one
			// back on.
			NurseryRhymesManager.onSceneEnd();
			SceneIndex++;
			if (SceneIndex < sceneList.Count)
			{
				currentActionCount = 0;
				InitScene(SceneIndex);
			}
			else
			{
				StartCoroutine("EndSong");
			}
		}

		private IEnumerator NextScene()
		{
			yield return Yielders.Get(0.1f);
			currentActionCount = 0;
			InitScene(SceneIndex);
		}

		private IEnumerator EndSong()
		{
			yield return Yielders.Get(endGameDelay);
			lyricsTimeStamps.GetComponent<TMP_Text>().alpha = 0f;
			languagesButtonBackground.transform.parent.gameObject.SetActive(false);
			uiProgRef.gameObject.SetActive(false);
			// Hides the game view and HUD before spawning the end game UI with the scene loader
			// and a reward of 2 coins.
			Camera.main.gameObject.SetActive(false);
			GameObject endGame = Object.Instantiate(uiEndGame);
			endGame.GetComponentInChildren<UIEndGame>().sceneLoaderRef = sceneLoaderRef;
			endGame.GetComponentInChildren<UIEndGame>().coinsToGain = 2;
			endGame.SetActive(true);
			if (!spectatorMode)
			{
				// Only interactive play marks the rhyme as played, and this flag stops BusBump
				// from showing its tutorial hand afterward.
				AccountManager.Instance.CurrentKid.state.hasAlreadyPlayedWheelsOnTheBus = true;
				AccountManager.Instance.SaveUserData();
			}
		}

		private void OnStartIntro()
		{
			// GetPersistentEventCount counts only listeners set in the Inspector, so listeners
			// added at runtime with AddListener are not invoked when none are set there.
			if (sceneList[SceneIndex].OnStartIntro.GetPersistentEventCount() > 0)
			{
				sceneList[SceneIndex].OnStartIntro.Invoke();
			}
		}

		private void OnStartLoop()
		{
			if (!spectatorMode)
			{
				// Only the current scene's colliders become tappable, and only in interactive
				// play; DisableInteractionsColliders turns off the colliders of every scene.
				for (int i = 0; i < sceneList[SceneIndex].interactionColliders.Length; i++)
				{
					sceneList[SceneIndex].interactionColliders[i].enabled = true;
				}
			}
			if (sceneList[SceneIndex].OnStartLoop.GetPersistentEventCount() > 0)
			{
				sceneList[SceneIndex].OnStartLoop.Invoke();
			}
		}

		private void OnStartTuto()
		{
			if (sceneList[SceneIndex].OnStartTuto.GetPersistentEventCount() > 0)
			{
				sceneList[SceneIndex].OnStartTuto.Invoke();
			}
		}

		private void OnTriggerAction()
		{
			if (sceneList[SceneIndex].OnTriggerAction.GetPersistentEventCount() > 0)
			{
				// Colliders go off before the action's listeners run, so nothing more can be
				// tapped until OnStartLoop enables them again.
				DisableInteractionsColliders();
				sceneList[SceneIndex].OnTriggerAction.Invoke();
			}
		}

		public void OnTriggerActionOnSceneIndex(int index)
		{
			if (SceneIndex == index)
			{
				RegisterAction();
			}
		}

		private IEnumerator PlayOutro(float time)
		{
			yield return Yielders.Get(time);
			animator.SetTrigger("TriggerOutro");
			isNeededActionCompleted = true;
			OnStartOutro();
		}

		private void OnStartOutro()
		{
			if (sceneList[SceneIndex].OnStartOutro.GetPersistentEventCount() > 0)
			{
				sceneList[SceneIndex].OnStartOutro.Invoke();
			}
		}

		public void AnimationEvent_StartLoop()
		{
			OnStartLoop();
		}

		public void AnimationEvent_TriggerAction()
		{
			// In spectator mode the animation itself triggers the action; interactive play goes
			// through AnimationEvent_TriggerEndActions instead.
			if (spectatorMode)
			{
				OnTriggerAction();
			}
		}

		public void AnimationEvent_TriggerEndActions()
		{
			if (isNeededActionCompleted && !spectatorMode)
			{
				DisableInteractionsColliders();
				OnTriggerAction();
			}
		}

		public void AnimationEvent_StartOutro()
		{
			// Spectator mode starts the outro from the animation, while interactive play starts it
			// from PlayOutro.
			if (spectatorMode)
			{
				animator.SetTrigger("TriggerOutro");
				OnStartOutro();
			}
		}

		private void ChangeLanguageButtonForCurrentLanguage()
		{
			for (int i = 0; i < languagesList.Count; i++)
			{
				if (languagesList[i].currentLanguage == AccountManager.Instance.Language())
				{
					languagesListIndex = i;
					SetLanguage(i);
				}
			}
		}

		public void ChangeLanguage()
		{
			if (lyricsAudioSourceOne.isPlaying || lyricsAudioSourceTwo.isPlaying)
			{
				// Cycles through the languages and wraps around, so with 3 languages index 2 goes
				// back to 0; nothing changes unless a lyric clip is playing.
				if (languagesListIndex == languagesList.Count - 1)
				{
					languagesListIndex = 0;
				}
				else
				{
					languagesListIndex++;
				}
				SetLanguage(languagesListIndex);
				lyricsTimeStamps.isChangingLanguage = true;
			}
		}

		private void SetLanguage(int index)
		{
			currentLyricsLanguage = languagesList[index].currentLanguage;
			lyricsTimeStamps.nextLanguage = currentLyricsLanguage;
			languagesButton.sprite = languagesList[index].buttonSprite;
			languagesButtonBackground.sprite = languagesList[index].buttonSpriteShadow;
			// Reloads the clip for the source that is not playing; while part one plays,
			// lyricsAudioSourceTwo gets the already-incremented next clip in the new language.
			if (!lyricsAudioSourceOne.isPlaying)
			{
				lyricsAudioSourceOne.clip = Resources.Load(currentNurseryRhyme + "Audio/" + currentLyricsLanguage + "/c" + lyricsIndex) as AudioClip;
			}
			else
			{
				lyricsAudioSourceTwo.clip = Resources.Load(currentNurseryRhyme + "Audio/" + currentLyricsLanguage + "/c" + lyricsIndex) as AudioClip;
			}
		}

		private void DisableInteractionsColliders()
		{
			for (int i = 0; i < sceneList.Count; i++)
			{
				for (int j = 0; j < sceneList[i].interactionColliders.Length; j++)
				{
					sceneList[i].interactionColliders[j].enabled = false;
				}
			}
		}
	}
}

/*
 * Drives the windshield wipers. SpawnBlot fills each blot slot with a random blot, and each
 * AnimateWiper call swings both wipers through three strokes while fading every blot a little.
 * HighlightWipers shows or hides the windshield highlight and, for a kid who has not played this
 * rhyme before, sends a tutorial hand to the wiper and taps it until the highlight goes away. Two
 * flags gate erasing: blotsAreSpawned lets erase coroutines start, and spawnedBlots lets them
 * change alpha only once every slot has its blot and cached renderer.
 */
using System.Collections;
using UnityEngine;

namespace NurseryRhymes
{
    // This class is the wipers logic. When user interact with wipers: erase blots, and wipers animation.
    public class BusWipers : MonoBehaviour
    {
        public Collider2D wiperCollider;
        public GameObject wiperLeft;
        public GameObject wiperRight;
        public GameObject windshieldInactiveHighlight;

        public GameObject tutorialHand;

        public Transform[] blotSlots;
        public GameObject[] blotPrefabs;
        public AudioClip wiperSound;

        /// <summary>
        /// Added to the wiper collider position so the tutorial hand stops 0.1 units above it.
        /// </summary>
        private Vector3 wiperColliderOffset = new Vector3(0,0.1f,0);
        /// <summary>
        /// Captured in Start; the hand returns here when the highlight is turned off.
        /// </summary>
        private Vector3 tutorialHandStartPosition = new Vector3();
        /// <summary>
        /// Both wipers are reset to these fixed angles before every wipe, so strokes always start
        /// from the same pose even if an earlier tween had not finished.
        /// </summary>
        private Vector3 rightWiperStartEulers = new Vector3(0, 180, 356.8f);
        private Vector3 leftWiperStartEulers = new Vector3(0, 180, 1.2f);
        /// <summary>
        /// Each stroke swings a wiper 75 degrees about its local z axis and back.
        /// </summary>
        private readonly Vector3 rotationAmount = new Vector3(0f, 0f, 75f);
        /// <summary>
        /// Set as soon as spawning begins, while spawnedBlots is set only after the spawn loop
        /// ends; a wipe during the 0.2 s spawn delays starts erasing but fades nothing.
        /// </summary>
        private bool blotsAreSpawned = false;
        private bool spawnedBlots = false;
        /// <summary>
        /// One cached renderer per slot, at the same index as blotSlots.
        /// </summary>
        private SpriteRenderer[] _renderers;

        private void Start()
        {
            tutorialHandStartPosition = tutorialHand.transform.position;
        }

        public void SpawnBlot()
        {
            blotsAreSpawned = true;
            StartCoroutine("SpawnBlotsWithDelay");
        }

        private IEnumerator EnableTutorialHand()
        {
            // The 1.55 s wait below outlasts this 1.5 s move, so tapping starts only after the
            // hand arrives.
            iTween.MoveTo(tutorialHand, wiperCollider.transform.position + wiperColliderOffset, 1.5f);
            yield return Yielders.Get(1.55f);
            // Rechecked every 1.5 s, so hiding the highlight ends the tapping loop.
            while (windshieldInactiveHighlight.activeInHierarchy)
            {
                tutorialHand.GetComponent<Animator>().SetTrigger("Tap");
                yield return Yielders.Get(1.5f);
            }
        }

        public void HighlightWipers(bool enable)
        {
            windshieldInactiveHighlight.SetActive(enable);
            if (enable)
            {
                // Only a first play gets the tutorial; the same check below means the hand is sent
                // back only when it was sent out.
                if (!AccountManager.Instance.CurrentKid.state.hasAlreadyPlayedWheelsOnTheBus)
                {
                    StartCoroutine(EnableTutorialHand());
                }
            }
            else
            {
                if (!AccountManager.Instance.CurrentKid.state.hasAlreadyPlayedWheelsOnTheBus)
                {
                    iTween.MoveTo(tutorialHand, tutorialHandStartPosition, 2.5f);
                }
            }
        }

        public void AnimateWiper(bool resetCollider)
        {
            // Disables tutorial hand when the wipers move
            HighlightWipers(false);

            // Disabling the collider blocks a second wipe during the roughly one-second animation;
            // AnimatingWiper turns it back on at the end.
            if (resetCollider)
            {
                wiperCollider.enabled = false;
            }

            wiperLeft.transform.eulerAngles = leftWiperStartEulers;
            wiperRight.transform.eulerAngles = rightWiperStartEulers;

            StartCoroutine(AnimatingWiper(wiperLeft, resetCollider));
            StartCoroutine(AnimatingWiper(wiperRight, resetCollider));

            // Erasing runs alongside the wiper coroutines, not after them.
            EraseBlot();
        }

        private IEnumerator SpawnBlotsWithDelay()
        {
            _renderers = new SpriteRenderer[blotSlots.Length];

            for (int i = 0; i < blotSlots.Length; i++)
            {
                yield return Yielders.Get(0.2f);
                // Integer Random.Range excludes its upper bound, so every prefab index can be
                // picked; the blot is parented to its slot.
                GameObject blot = Instantiate(blotPrefabs[Random.Range(0, blotPrefabs.Length)], blotSlots[i]);
                blot.transform.localPosition = Vector3.zero;
                // Caches the first SpriteRenderer under the slot for SubstractAlpha.
                _renderers[i] = blotSlots[i].GetComponentInChildren<SpriteRenderer>();
                iTween.ScaleTo(blot, new Vector3(0.15f, 0.15f, 0.15f), 0.25f);
            }
            spawnedBlots = true;
        }

        /// <summary>
        /// Six tweens of 0.1666 s, each followed by a 0.1667 s wait, give three out-and-back
        /// strokes in about one second; the slightly longer wait lets each tween end before the
        /// next starts.
        /// </summary>
        private IEnumerator AnimatingWiper(GameObject wiperGO, bool resetCollider)
        {
            SoundManager.Instance.PlaySound(wiperSound, 0.25f);
            // Applies to the object SoundManager reports as its last one-shot, the one just
            // created by PlaySound.
            SoundManager.Instance.LastOneShotAudioGameObject.GetComponent<AudioSource>().playOnAwake = false;

            // Save start rotation before tweening
            Vector3 wiperStartRotation = wiperGO.transform.localEulerAngles;
            iTween.RotateTo(wiperGO, iTween.Hash("rotation", wiperStartRotation + rotationAmount, "time", 0.1666f, "islocal", true, "easetype", iTween.EaseType.easeInOutQuad));
            yield return Yielders.Get(0.1667f);
            iTween.RotateTo(wiperGO, iTween.Hash("rotation", wiperStartRotation, "time", 0.1666f, "islocal", true, "easetype", iTween.EaseType.easeInOutQuad));
            yield return Yielders.Get(0.1667f);
            iTween.RotateTo(wiperGO, iTween.Hash("rotation", wiperStartRotation + rotationAmount, "time", 0.1666f, "islocal", true, "easetype", iTween.EaseType.easeInOutQuad));
            yield return Yielders.Get(0.1667f);

            iTween.RotateTo(wiperGO, iTween.Hash("rotation", wiperStartRotation, "time", 0.1666f, "islocal", true, "easetype", iTween.EaseType.easeInOutQuad));
            yield return Yielders.Get(0.1667f);
            iTween.RotateTo(wiperGO, iTween.Hash("rotation", wiperStartRotation + rotationAmount, "time", 0.1666f, "islocal", true, "easetype", iTween.EaseType.easeInOutQuad));
            yield return Yielders.Get(0.1667f);
            iTween.RotateTo(wiperGO, iTween.Hash("rotation", wiperStartRotation, "time", 0.1666f, "islocal", true, "easetype", iTween.EaseType.easeInOutQuad));
            yield return Yielders.Get(0.1667f);

            if (resetCollider)
            {
                wiperCollider.enabled = true;
            }
        }

        public void EraseBlot()
        {
            if (blotsAreSpawned)
            {
                StartCoroutine(ErasingBlot());
            }
        }

        private IEnumerator ErasingBlot()
        {
            // Starts half a stroke in, then fades every 0.1666 s, so the six fades fall between
            // the six tween steps.
            yield return Yielders.Get(0.08333f);
            // Six steps of 0.0417 take about 0.25 alpha off per wipe, so a blot starting at alpha
            // 1 is near 0 after four wipes.
            for (int i = 0; i < 6; i++)
            {
                SubstractAlpha();
                yield return Yielders.Get(0.1666f);
            }
        }

        // Substract alpha based on current blot alpha color
        private void SubstractAlpha()
        {
            if (spawnedBlots)
            {
                for (int i = 0; i < blotSlots.Length; i++)
                {
                    // Resets the tint to white while lowering alpha from the current value.
                    _renderers[i].color = new Color(1, 1, 1, _renderers[i].color.a - 0.0417f);
                    // Play splash particle system and update color
                    ParticleSystem splashParticleSystem = _renderers[i].GetComponentInChildren<ParticleSystem>();
                    splashParticleSystem.Play();
                    ParticleSystem.MainModule mainRef = splashParticleSystem.main;
                    // Splash particles start black at the same lowered alpha, so the splash fades
                    // along with its blot.
                    mainRef.startColor = new Color(0, 0, 0, _renderers[i].color.a - 0.0417f);
                }
            }
        }
    }
}

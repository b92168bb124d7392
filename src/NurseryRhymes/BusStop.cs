/*
 * Stages the bus-stop scene. Tapping the driver boards kids one at a time from a queue outside,
 * and the driver later gets off and back on. Tapping the door lets kids out, last in first out,
 * and at the end everyone waves. kidturn is the shared cursor: KidHopOnTheBus boards kids[kidturn]
 * and then increments it, while KidHopOffTheBus decrements it and then lets that kid out. Each
 * step is a coroutine of iTween moves with fixed waits, and characters change parent and sorting
 * order as they cross the door. Highlights point at the driver or the door, along with a tutorial
 * hand that is shown only to a kid who has not played before.
 */
using UnityEngine;
using Spine.Unity;

namespace NurseryRhymes
{
    public class BusStop : MonoBehaviour
    {
        //busStop
        public BoxCollider2D driverCollider;
        public BoxCollider2D doorCollider;
        public GameObject driver;
        public SkeletonAnimator driverSkeletonAnimator;
        public GameObject teacher;
        public GameObject[] kids;
        public GameObject doorLeft;
        public GameObject doorRight;
        public GameObject doorHighlight;
        public GameObject tutorialHand;

        public Transform kidsContainer;
        public Transform slotDoor;
        public Transform[] slotsDriver;
        public Transform[] slotsInsideTheBus;
        public Transform[] slotsOutsidetheBus;

        public AudioClip doorsOpening;
        public AudioClip doorsClosing;

        /// <summary>
        /// Count of kids on board, which is also the index of the next kid to board. With
        /// resetCollider set, the collider checks in MoveKid and MoveKidOutOfTheBus stop taps at
        /// kids.Length and at 0.
        /// </summary>
        private int kidturn;
        /// <summary>
        /// Start replaces this literal with the hand's scene position, which is where the hand
        /// returns when a highlight is turned off.
        /// </summary>
        private Vector3 tutorialHandStartPosition = new Vector3(-0.55f, -11.1f, 0);
        private Vector3 tutorialHandOffset = new Vector3(0.2f, -0.4f, 0);
        
        void Start()
        {
            tutorialHandStartPosition = tutorialHand.transform.position;
        }

        public void HighlightDriver(bool enable)
        {
            // The pose is reset right after each skin swap here and wherever else a skin is set.
            driverSkeletonAnimator.skeleton.SetSkin(enable ? "DriverHighlighted" : "Driver");
            driverSkeletonAnimator.skeleton.SetToSetupPose();
            
            // An alpha of 0.25 marks the driver as highlighted and 0 clears it. MoveTutorialHand
            // polls this same alpha to know when to stop, and StartDriverBlink writes it only
            // after a 0.2 s wait.
            Color blinkColor = new Color(1f, 1f, 1f, enable ? 0.25f : 0f);
            StartCoroutine(StartDriverBlink(blinkColor));

            if(enable)
            {
                if (!AccountManager.Instance.CurrentKid.state.hasAlreadyPlayedWheelsOnTheBus)
                {
                    StartCoroutine(MoveTutorialHand());
                }
            }
            else
            {
                if (!AccountManager.Instance.CurrentKid.state.hasAlreadyPlayedWheelsOnTheBus)
                {
                    iTween.MoveTo(tutorialHand, tutorialHandStartPosition, 1.5f);
                }                
            }
        }

        System.Collections.IEnumerator MoveTutorialHand()
        {
            tutorialHand.SetActive(true);
            // Aims the hand 0.7 units below the driver, at z 0.
            iTween.MoveTo(tutorialHand, new Vector3(driver.transform.position.x, driver.transform.position.y - 0.7f, 0f), 1.5f);
            yield return Yielders.Get(1.55f);

            // Taps every 1.5 s while the first driver material's _BlinkingColor alpha is above 0,
            // which lasts until HighlightDriver(false) has cleared it.
            while(driver.GetComponentInChildren<MeshRenderer>().materials[0].GetColor("_BlinkingColor").a > 0)
            {                
                tutorialHand.GetComponent<Animator>().SetTrigger("Tap");
                yield return Yielders.Get(1.5f);
            }            
        }

        System.Collections.IEnumerator StartDriverBlink(Color blinkColor)
        {
            yield return Yielders.Get(0.2f);

            // Every material on the driver's mesh gets the color, not just the first.
            for (int i = 0; i < driverSkeletonAnimator.GetComponent<MeshRenderer>().materials.Length; i++)
            {
                driverSkeletonAnimator.GetComponent<MeshRenderer>().materials[i].SetColor("_BlinkingColor", blinkColor);
            }
        }

        public void KidHopOnTheBus(bool resetCollider)
        {
            // Turning the highlight off also sends the tutorial hand home and clears the blink
            // alpha that ends its tap loop.
            HighlightDriver(false);

            if (resetCollider)
            {
                driverCollider.enabled = false;
            }

            driver.GetComponentInChildren<Animator>().SetTrigger("WaveHand");
            // MoveKid gets kidturn before the increment and MoveKidQueue gets it after. For
            // kidturn 0, kid 0 boards and kids 1 onward shuffle forward in the queue.
            StartCoroutine(MoveKid(kidturn, resetCollider));

            kidturn++;
            StartCoroutine(MoveKidQueue(kidturn));
        }

        void StopWalk(int index)
        {
            // MoveKidQueue calls this by name through iTween's oncomplete and passes the kid
            // index, so its name and int parameter must stay.
            kids[index].GetComponentInChildren<Animator>().SetTrigger("StopWalking");
        }

        System.Collections.IEnumerator MoveKid(int index, bool resetCollider)
        {
            yield return Yielders.Get(0.5f);

            kids[index].GetComponentInChildren<Animator>().SetTrigger("HopOnBus");
            yield return Yielders.Get(0.2f);
            iTween.MoveTo(kids[index], iTween.Hash("position", slotDoor.position, "time", 0.5f, "easetype", iTween.EaseType.linear));

            yield return Yielders.Get(0.5f);

            // kidturn is read 1.2 s after the tap, when it already counts this kid. With 5 kids,
            // for example, kidturn is 5 after the fifth boarding and the driver collider stays
            // off.
            if (resetCollider && kidturn < kids.Length)
            {
                driverCollider.enabled = true;
            }

            // Inside the bus, a kid draws at 16/15, with the MeshRenderer one above the
            // SpriteRenderer, and rides with slotDoor as parent. Kids outside use 150/149 under
            // kidsContainer.
            kids[index].GetComponentInChildren<MeshRenderer>().sortingOrder = 16;
            kids[index].GetComponentInChildren<SpriteRenderer>().sortingOrder = 15;
            kids[index].transform.SetParent(slotDoor);

            // The skin name comes from the GameObject's name, so renaming a kid in the scene
            // breaks this lookup. The Back variant used when leaving follows the same rule.
            kids[index].GetComponentInChildren<SkeletonAnimator>().skeleton.SetSkin(kids[index].name);
            kids[index].GetComponentInChildren<SkeletonAnimator>().skeleton.SetToSetupPose();
            // x is negated here and again after the walk, so the kid faces the other way only
            // while walking to its seat.
            kids[index].transform.localScale = new Vector3(kids[index].transform.localScale.x * -1f, kids[index].transform.localScale.y, kids[index].transform.localScale.z);
            kids[index].GetComponentInChildren<Animator>().SetTrigger("StartWalking");
            // The walk time is 0.5 + 0.5 × (4 - index): 2.5 s for kid 0 and 1 s for kid 3. The
            // wait below matches it.
            iTween.MoveTo(kids[index], iTween.Hash("position", slotsInsideTheBus[index].position, "time", 0.5f + 0.5f * (4 - index), "easetype", iTween.EaseType.linear));

            yield return Yielders.Get(0.5f + 0.5f * (4 - index));

            kids[index].GetComponentInChildren<Animator>().SetTrigger("StopWalking");
            kids[index].transform.localScale = new Vector3(kids[index].transform.localScale.x * -1f, kids[index].transform.localScale.y * 1f, kids[index].transform.localScale.z * 1f);
        }

        System.Collections.IEnumerator MoveKidQueue(int index)
        {
            yield return Yielders.Get(0.5f);

            for (int i = index; i < kids.Length; i++)
            {
                kids[i].GetComponentInChildren<Animator>().SetTrigger("StartWalking");
                // Each remaining kid i moves to outside slot i - index; after kid 0 boards, kid 1
                // takes slot 0 and kid 2 takes slot 1. Each kid stops walking through StopWalk
                // when its 1 s move completes.
                iTween.MoveTo(kids[i], iTween.Hash("position", slotsOutsidetheBus[i - index].position, "time", 1f, "oncomplete", "StopWalk", "oncompletetarget", gameObject, "oncompleteparams", i));
            }
        }

        public void DriverHopOffTheBus()
        {
            StartCoroutine(DriverHoppingOffTheBus());
        }

        System.Collections.IEnumerator DriverHoppingOffTheBus()
        {
            yield return Yielders.Get(2f);
            // Doors open by squashing their x scale to 0. They close back to x = 1 on the left and
            // x = -1 on the right, because the right door is mirrored.
            iTween.ScaleTo(doorLeft, iTween.Hash("scale", new Vector3(0f, 1f, 1f), "time", 0.3f, "easetype", iTween.EaseType.linear));
            iTween.ScaleTo(doorRight, iTween.Hash("scale", new Vector3(0f, 1f, 1f), "time", 0.3f, "easetype", iTween.EaseType.linear));           
            
            yield return Yielders.Get(0.5f);

            driver.GetComponentInChildren<Animator>().SetTrigger("HopOnBus");
            yield return Yielders.Get(0.2f);

            // The driver leaves slotDoor for kidsContainer, drawing at 140/139, then walks to
            // slotsDriver[0] and slotsDriver[1]. The final x flip turns it around.
            driver.GetComponentInChildren<MeshRenderer>().sortingOrder = 140;
            driver.GetComponentInChildren<SpriteRenderer>().sortingOrder = 139;
            driver.transform.SetParent(kidsContainer);
            iTween.MoveTo(driver, iTween.Hash("position", slotsDriver[0].position, "time", 0.5f, "easetype", iTween.EaseType.linear));

            yield return Yielders.Get(0.5f);
            
            driver.GetComponentInChildren<Animator>().SetTrigger("StartWalking");
            iTween.MoveTo(driver, iTween.Hash("position", slotsDriver[1].position, "time", 1f, "easetype", iTween.EaseType.linear));

            yield return Yielders.Get(1f);

            driver.GetComponentInChildren<Animator>().SetTrigger("StopWalking");
            driver.transform.localScale = new Vector3(driver.transform.localScale.x * -1f, driver.transform.localScale.y, driver.transform.localScale.z);
        }

        public void DriverHopOnTheBus()
        {
            StartCoroutine(DriverHoppingOnTheBus());
        }

        System.Collections.IEnumerator DriverHoppingOnTheBus()
        {         
            // The Back skin is used for the walk to the door. The plain skin returns once the
            // driver is inside and mirrored again.
            driver.GetComponentInChildren<SkeletonAnimator>().skeleton.SetSkin(driver.name + "Back");
            driver.GetComponentInChildren<SkeletonAnimator>().skeleton.SetToSetupPose();

            iTween.MoveTo(driver, iTween.Hash("position", slotsDriver[0].position, "time", 0.75f, "easetype", iTween.EaseType.linear));
            driver.GetComponentInChildren<Animator>().SetTrigger("StartWalking");

            yield return Yielders.Get(0.75f);

            driver.GetComponentInChildren<Animator>().SetTrigger("HopOnBus");
            yield return Yielders.Get(0.2f);
            iTween.MoveTo(driver, iTween.Hash("position", slotDoor.position, "time", 0.5f, "easetype", iTween.EaseType.linear));           
            
            yield return Yielders.Get(0.5f);

            driver.GetComponentInChildren<MeshRenderer>().sortingOrder = 16;
            driver.GetComponentInChildren<SpriteRenderer>().sortingOrder = 15;
            driver.transform.SetParent(slotDoor);
            driver.transform.localScale = new Vector3(driver.transform.localScale.x * -1f, driver.transform.localScale.y, driver.transform.localScale.z);
            driver.GetComponentInChildren<SkeletonAnimator>().skeleton.SetSkin(driver.name);
            driver.GetComponentInChildren<SkeletonAnimator>().skeleton.SetToSetupPose();

            yield return Yielders.Get(0.25f);
            
            iTween.ScaleTo(doorLeft, iTween.Hash("scale", Vector3.one, "time", 0.3f, "easetype", iTween.EaseType.linear));
            iTween.ScaleTo(doorRight, iTween.Hash("scale", new Vector3(-1f, 1f, 1f), "time", 0.3f, "easetype", iTween.EaseType.linear));

            yield return Yielders.Get(1f);

            // The driver ends hidden once it is inside and the doors have closed.
            driver.SetActive(false);
        }

        public void HighlightBusDoor(bool enable)
        {
            // The door highlight's active state is what ends EnableDoorTutorialHand's tap loop.
            doorHighlight.SetActive(enable);

            if (!AccountManager.Instance.CurrentKid.state.hasAlreadyPlayedWheelsOnTheBus)
            {
                if (enable)
                {
                    StartCoroutine(EnableDoorTutorialHand());
                }
                else
                {
                    iTween.MoveTo(tutorialHand, tutorialHandStartPosition, 1.5f);
                }
            }
        }

        System.Collections.IEnumerator EnableDoorTutorialHand()
        {
            iTween.MoveTo(tutorialHand, doorHighlight.transform.position + tutorialHandOffset, 1.5f);
            yield return Yielders.Get(1.55f);

            while (doorHighlight.activeInHierarchy)
            {
                tutorialHand.GetComponent<Animator>().SetTrigger("Tap");
                yield return Yielders.Get(1.5f);
            }
        }

        public void KidHopOffTheBus(bool resetCollider)
        {
            HighlightBusDoor(false);

            if (resetCollider)
            {
                doorCollider.enabled = false;
            }

            // kidturn is decremented first, so the kid who leaves is the last one who boarded.
            kidturn--;
            StartCoroutine(MoveKidOutOfTheBus(kidturn, resetCollider));
        }

        System.Collections.IEnumerator MoveKidOutOfTheBus(int index, bool resetCollider)
        {
            kids[index].GetComponentInChildren<Animator>().SetTrigger("StartWalking");
            // The walk to the door takes 0.5 × (4 - index) s: 1.5 s for kid 1 and 0.5 s for kid 3.
            // The wait below matches it.
            iTween.MoveTo(kids[index], iTween.Hash("position", slotDoor.position, "time", 0.5f * (4 - index), "easetype", iTween.EaseType.linear));
            int firstSlot = 3;

            // Kids still aboard move up, filling from slot 3 downward. If kid 2 leaves, kid 1
            // takes slot 3 and kid 0 takes slot 2.
            for (int i = index - 1; i > -1; i--)
            {
                iTween.MoveTo(kids[i], iTween.Hash("position", slotsInsideTheBus[firstSlot].position, "time", 0.5f, "easetype", iTween.EaseType.linear));
                firstSlot--;
            }

            yield return Yielders.Get(0.5f * (4 - index));

            kids[index].GetComponentInChildren<Animator>().SetTrigger("StopWalking");
            iTween.ScaleTo(doorLeft, iTween.Hash("scale", new Vector3(0f, 1f, 1f), "time", 0.3f, "easetype", iTween.EaseType.linear));
            iTween.ScaleTo(doorRight, iTween.Hash("scale", new Vector3(0f, 1f, 1f), "time", 0.3f, "easetype", iTween.EaseType.linear));
            SoundManager.Instance.PlaySound(doorsOpening, 1f);

            yield return Yielders.Get(0.5f);

            kids[index].GetComponentInChildren<Animator>().SetTrigger("HopOnBus");
            yield return Yielders.Get(0.2f);

            // The door can be tapped again only while kids remain. After kid 0 leaves, kidturn is
            // 0 and the collider stays off.
            if (resetCollider && kidturn > 0)
            {
                doorCollider.enabled = true;
            }

            kids[index].GetComponentInChildren<MeshRenderer>().sortingOrder = 150;
            kids[index].GetComponentInChildren<SpriteRenderer>().sortingOrder = 149;
            kids[index].transform.SetParent(kidsContainer);
            // Each leaving kid steps out to outside slot 0 first. Kids other than 0 then walk on
            // to their own slot at 0.35 s per index, for example 1.05 s for kid 3.
            iTween.MoveTo(kids[index], iTween.Hash("position", slotsOutsidetheBus[0].position, "time", 0.5f, "easetype", iTween.EaseType.linear));

            yield return Yielders.Get(0.5f);
                      
            iTween.ScaleTo(doorLeft, iTween.Hash("scale", Vector3.one, "time", 0.3f, "easetype", iTween.EaseType.linear));
            iTween.ScaleTo(doorRight, iTween.Hash("scale", new Vector3(-1f, 1f, 1f), "time", 0.3f, "easetype", iTween.EaseType.linear));
            SoundManager.Instance.PlaySound(doorsClosing, 1.5f);
            // Negated here and again at the end, so the kid faces the other way only for the walk
            // to its slot.
            kids[index].transform.localScale = new Vector3(kids[index].transform.localScale.x * -1, kids[index].transform.localScale.y, kids[index].transform.localScale.z);

            if (index != 0)
            {
                kids[index].GetComponentInChildren<Animator>().SetTrigger("StartWalking");
                iTween.MoveTo(kids[index], iTween.Hash("position", slotsOutsidetheBus[index].position, "time", 0.35f * index, "easetype", iTween.EaseType.linear));

                yield return Yielders.Get(0.35f * index);

                kids[index].GetComponentInChildren<Animator>().SetTrigger("StopWalking");
            }            

            // Leaving kids end up on their Back skin.
            kids[index].GetComponentInChildren<SkeletonAnimator>().skeleton.SetSkin(kids[index].name + "Back");
            kids[index].GetComponentInChildren<SkeletonAnimator>().skeleton.SetToSetupPose();
            kids[index].transform.localScale = new Vector3(kids[index].transform.localScale.x * -1f, kids[index].transform.localScale.y * 1f, kids[index].transform.localScale.z * 1f);
        }
        
        public void KidsAndTeacherWaving()
        {
            StartCoroutine(Waving());
        }

        public System.Collections.IEnumerator Waving()
        {
            // After 3 s, each kid starts WaveHandLoop 0.25 s apart, and the teacher starts 0.25 s
            // after the last kid.
            yield return Yielders.Get(3f);

            for (int i = 0; i < kids.Length; i++)
            {
                kids[i].GetComponentInChildren<Animator>().SetTrigger("WaveHandLoop");
                yield return Yielders.Get(0.25f);
            }
            yield return Yielders.Get(0.25f);

            teacher.GetComponentInChildren<Animator>().SetTrigger("WaveHandLoop");
        }
    }
}

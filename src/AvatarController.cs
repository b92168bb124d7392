/*
 * Drives one dragable, Spine-animated character: it turns touch down, drag and release into taps,
 * drops or a walk into a bus, moves the character along points with iTween, toggles Animator
 * triggers and bools for holding, anticipating, hand washing and rope jumping, and swaps Spine
 * skins and attachments for facing direction, clothes, accessories, ailments and cures. Its shared
 * flags (interruptable, doingSomething, isWalking, anticipating, hanging, isJumpingRope) are set
 * by one method and checked by others, so they gate which actions may start. Start must run first,
 * since most methods reach the Animator and skeleton through spineCharacter, which Start finds. A
 * touch goes OnTouchDown, then LateUpdate moves the avatar and calls OnDrag each frame, then
 * OnTouchUp decides tap or drop.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using Spine;
using Spine.Unity;

/// <summary>
/// Members such as InDrag, inDrag, IsLock, WorldPosition, decalDrag, offsetWhileInDrag and destPos
/// are not declared in this class, so they come from the MultiTouchDragableObject base.
/// </summary>
public class AvatarController : MultiTouchDragableObject
{
		#region Public Variables
		public delegate void DropJumpRope();
		/// <summary>
		/// StopRopeJumping raises this only when a rope jump was actually running, never on its
		/// forced-stop branch.
		/// </summary>
		public event DropJumpRope OnStopRopeJumping;

		public bool FacingCamera { get {return facingCamera;}}
		public bool IsTeacher { get {return isTeacher;} }
		public bool IsWalking { get {return isWalking;} }
		public bool IsDribbling { get {return isDribbling;} }

		/// <summary>
		/// Many methods set this while an action runs; while true, CanBeControlled, TryAnticipating
		/// and StopAndWashHands refuse to start anything.
		/// </summary>
		public bool DoingSomething { get { return doingSomething; } set { doingSomething = value; } }
		public bool CantTakeObject { get { return cantTakeObject; } set { cantTakeObject = value; } }

		/// <summary>
		/// While non-null, taps and drags are forwarded to this zone and CanBeControlled returns
		/// false; ResetCurrentStation hands the avatar back and clears it.
		/// </summary>
		public AvatarDropZone CurrentStationZone
		{
				get
				{
						return currentStationZone;
				}
				set
				{
						currentStationZone = value;
				}
		}

		public GameObject LastActivity
		{
				get
				{
						return lastActivity;
				}
				set
				{
						lastActivity = value;
				}
		}

		public GameObject temporaryHeldItem;

		public string CurrentSkin { get { return currentSkin; } }
		public string AvatarName { get { return avatarName; } }
		public bool IsMale { get { return isMale; } }
		public string AccessoryName { get { return accessoryName; } set { accessoryName = value; } }
		public string ClothesName { get { return clothesName; } set { clothesName = value; } }
		public GameObject SpineCharacter { get { return spineCharacter; } }
		public string DefaultSkin { get { return defaultSkin; } }

		public float ScaleFactor { get {
						return scaleFactor;
				} set {
						scaleFactor = value;
						// The sign of the current x scale is kept so the facing direction
						// survives: x = -1 with value 2 gives (-2, 2, 2).
						transform.localScale = new Vector3 (1 * Mathf.Sign (transform.localScale.x), 1, 1) * value;
				} }

		#endregion

		#region Private Variables
		/// <summary>
		/// Not constant: RunOnPath raises it to 20 and ResetMoveSpeed puts it back to 3, and WalkTo
		/// and DribbleTo reset it before moving, so only WalkOnPath inside RunOnPath uses the fast
		/// speed.
		/// </summary>
		private float AVATAR_SPEED = 3f;
		/// <summary>
		/// A release within 0.15 s of touch down counts as a tap, and OnDrag waits this long before
		/// switching to the hanging pose.
		/// </summary>
		private float TAP_DELAY = 0.15f;
		/// <summary>
		/// CanBeControlled stays false for 30 s after the last tap; lastTap of -1 means never
		/// tapped and skips this check.
		/// </summary>
		private float ALONE_DELAY = 30f;
		private float lastTap = -1f;

		//Avatar Components
		private GameObject spineCharacter;

		//Other Variables
		private GameObject defaultClothes;
		/// <summary>
		/// When false, OnTouchDown and OnTouchUp return at once, so the player cannot grab the
		/// avatar mid-action.
		/// </summary>
		private bool interruptable = true;
		private int defaultSortOrder;
		private float tappedTimer;
		private bool facingCamera = true;
		private bool isMale = true;
		/// <summary>
		/// World position at touch down; ResetAvatarPosition tweens back to it.
		/// </summary>
		private Vector3 draggedSourcePosition;
		private Vector3 mouseTapPosition;
		private AvatarDropZone currentStationZone;
		/// <summary>
		/// Must be set through SetSkin before Start runs, because Start reads it to detect teacher
		/// and gender and to build defaultSkin.
		/// </summary>
		private string currentSkin = string.Empty;
		private int lastAudioPlayed = -1;

		private GameObject heldObject = null;
		private bool doingSomething;
		private bool cantTakeObject;
		private bool isWalking;
		private bool isDribbling;
		private bool isJumpingRope;
		private GameObject lastActivity;
		/// <summary>
		/// Guards the anticipation triggers so StartAnticipating and StopAnticipating each fire
		/// once per cycle.
		/// </summary>
		private bool anticipating;
		/// <summary>
		/// True from the first OnDrag after TAP_DELAY until the release; it keeps OnDrag's layer
		/// and animation setup to once per drag.
		/// </summary>
		private bool hanging;
		private string avatarName;
		private bool isTeacher;
		private bool isDropping;
		/// <summary>
		/// Latched by OnDrag while a rope jump runs, so StopRopeJumping can still send the idle
		/// trigger after isJumpingRope has been cleared.
		/// </summary>
		private bool forceStopRopeAnimation;
		/// <summary>
		/// Recorded by RopeJumping; OnTouchUp compares it to the current position to decide whether
		/// to stop the jump.
		/// </summary>
		private Vector3 avatarPositionJumpingRope;
		private string clothesName = string.Empty;
		private string defaultSkin = string.Empty;
		private string accessoryName = string.Empty;
		private bool canWashHands = true;
		private float scaleFactor = 1;

		private AILMENTS ailment = AILMENTS.NULL;
		private BROKEN_BONES brokenBones = BROKEN_BONES.NULL;
		/// <summary>
		/// Cure progress from 0 to 3; DoCure never lets it go down, and reaching 3 resets it to 0.
		/// </summary>
		private int cureStep = 0;
		/// <summary>
		/// -1 means no scratch; 0 or 1 selects which head scratch attachment InflictAilment shows.
		/// </summary>
		private int scratches = -1;

		/// <summary>
		/// Local position at touch down; OnTouchUp tweens back here unless the kid goes into the
		/// bus.
		/// </summary>
		private Vector3 startPosition = new Vector3 ();

		#endregion

		public Transform leftHandPivot;
		public Transform ballPivot;
		public Transform rightHandPivot;
		public Transform leftFistPivot;
		public Transform shovelPivot;

		public ParticleSystem sleepParticles;

		public CalterelBusDoor busDoors;
		/// <summary>
		/// Set by OnTriggerEnter2D and read by MoveKidInBus, which needs it to be non-null.
		/// </summary>
		private DragableCalterelBus bus = null;

		#region Public Functions

		public void SetInterruptable(bool currentlyInterruptable)
		{
				interruptable = currentlyInterruptable;
		}

		public void SetToInterruptable()
		{
				interruptable = true;
		}

		#endregion

		#region Core Functions

		/// <summary>
		/// Needs a child object named "SpineCharacter" with a Renderer and SkeletonAnimator.
		/// </summary>
		private void Start()
		{
				spineCharacter = transform.Find ("SpineCharacter").gameObject;
				defaultSortOrder = spineCharacter.GetComponent<Renderer>().sortingOrder;

				// Substring checks: a "Teacher" skin sets both teacher and female, a "Girl" skin
				// only female, anything else stays male.
				if (currentSkin.Contains("Teacher"))
				{
						isTeacher = true;
						isMale = false;
				}

				if (currentSkin.Contains ("Girl"))
				{
						isMale = false;
				}

				// Strips clothing tokens to get the base skin, e.g. "TeacherSick" becomes
				// "Teacher"; TurnAround and SetDefaultClothes build skins from it.
				defaultSkin = RemoveShirtNames(currentSkin);

				// With an empty skin the skeleton keeps whatever skin it already has.
				if (currentSkin != string.Empty)
				{
						spineCharacter.GetComponent<SkeletonAnimator>().skeleton.SetSkin(currentSkin);
						spineCharacter.GetComponent<SkeletonAnimator>().skeleton.SetToSetupPose();
				}	      

				// Runs after the skin and setup pose are applied, since the setup pose resets slot
				// attachments.
				RefreshAccessory ();
		}

		public override void OnTouchDown()
		{                      
				if (interruptable == false) return;

				base.OnTouchDown();

				startPosition = transform.localPosition;

				PlaySelectionAudio ();

				draggedSourcePosition = transform.position; // Stocke la dernier position dans X rendu pour cette objet
				// Both timestamps use Time.fixedTime; OnTouchUp and OnDrag compare against it for
				// the tap window.
				tappedTimer = Time.fixedTime;
				mouseTapPosition = Input.mousePosition;

				// Cancels any running tween, such as the 2.5 s return to startPosition from an
				// earlier release, and any coroutine, before the new drag begins.
				StopEverything();

				lastTap = Time.fixedTime;
		}
        
		/// <summary>
		/// Halts every coroutine on this component (paths, rope sound, sad expression) and all
		/// tweens; pending Invoke calls such as DoDropObject or CanActAfterJumpRope still fire.
		/// </summary>
		public void StopEverything()
		{
				StopWalking();              

				StopAllCoroutines();

				iTween.Stop(gameObject);

				doingSomething = false;
		}

		public void ResetSpineLayer()
		{
				spineCharacter.GetComponent<Renderer>().sortingLayerName = "Default";
		}

		public override void OnTouchUp()
		{                      
				if (interruptable == false) return;

				base.OnTouchUp();

				// Releasing while the bus door reports isInDoor sends the kid into the bus instead
				// of back to its start.
				if (busDoors != null && busDoors.isInDoor)
				{
						busDoors.DeactivateTutoHand();
						SoundManager.Instance.PlaySound("sfx/SFX_Avatar_Happy_Boy_05");
						GoogleAnalyticsSingleton.Instance.LogEvent("Calterel Bus", "Picked up kid", string.Empty);

						StartCoroutine(MoveKidInBus());
				}
				else 
				{
						// The tween runs in local space because startPosition was taken from
						// localPosition.
						iTween.MoveTo (gameObject, iTween.Hash ("position", startPosition, "time", 2.5f, "isLocal", true));
				}


				// Distance is in screen pixels between touch down and release.
				float dist = Vector3.Distance(mouseTapPosition, Input.mousePosition);
				// Before any rope jump the recorded position is Vector3.zero, so this is true
				// whenever the avatar is not at the origin; StopRopeJumping then only acts if a
				// jump or forced stop is pending.
				bool jumpRope = avatarPositionJumpingRope != transform.position || hanging;

				// Example: a release 0.1 s after touch down with the pointer unmoved is a tap; one
				// at 0.2 s, or after moving, is a drop.
				if (!IsInTheSky() && (Time.fixedTime - tappedTimer < TAP_DELAY) && (dist < 0.1f))
				{
						AvatarTap();
				}
				else
				{
						// Held renderers were moved to "DraggedItem" in OnDrag and go back to
						// "Default" here.
						if (heldObject != null)
						{
								for (int i = 0; i<heldObject.GetComponentsInChildren<Renderer>().Length; i++)
								{
										heldObject.GetComponentsInChildren<Renderer>()[i].sortingLayerName = "Default";
								}
						}

						AvatarDrop();
						// Cleared after the drop so the next drag runs OnDrag's setup again.
						hanging = false;
				}

				if (jumpRope)
				{
						StopRopeJumping();
				}
		}

		/// <summary>
		/// Called from LateUpdate every frame while dragged; the setup block runs once per drag,
		/// after the tap window has passed.
		/// </summary>
		protected override void OnDrag()
		{
				if (hanging == false && Time.fixedTime - tappedTimer > TAP_DELAY)
				{
						if (facingCamera == false)
						{
								// A dragged avatar always shows its front skin.
								TurnAround(true);
						}

						//Change Layer Order
						spineCharacter.GetComponent<Renderer>().sortingLayerName = "DraggedItem";

						if (heldObject != null)
						{
								for (int i = 0; i<heldObject.GetComponentsInChildren<Renderer>().Length; i++)
								{
										heldObject.GetComponentsInChildren<Renderer>()[i].sortingLayerName = "DraggedItem";
								}
						}

						if (currentStationZone != null)
						{
								// Lets the zone react to its avatar being pulled away.
								currentStationZone.GetComponent<AvatarDropZone>().DraggedAvatar(gameObject);
						}

						hanging = true;

						//Start Hanging Animation
						AnimTrigger("StartHanging");
				}

				// Once set, it stays true until StopRopeJumping consumes it.
				if (forceStopRopeAnimation == false)
				{
						forceStopRopeAnimation = isJumpingRope;
				}
		}

		/// <summary>
		/// Disables touch, makes the body kinematic so physics does not fight the tweens, moves the
		/// kid to the door slot, then walks it to the first free seat.
		/// </summary>
		IEnumerator MoveKidInBus()
		{
				interruptable = false;

				gameObject.transform.SetParent(bus.doorSlot.transform.parent.transform);
				GetComponent<Rigidbody2D> ().isKinematic = true;
				iTween.MoveTo (gameObject, iTween.Hash(new object[]{
						"position", bus.doorSlot.localPosition, "time", 1, "isLocal", true
				}));
				iTween.RotateTo (gameObject, iTween.Hash(new object[]{
						"rotation", bus.doorSlot.localEulerAngles, "time", 1, "isLocal", true
				}));

				// Waits slightly longer than the 1 s move and rotate tweens before closing the
				// doors.
				yield return Yielders.Get (1.1f);

				busDoors.CloseDoors();


				GetComponentInChildren<MeshRenderer>().sortingOrder = 16;

				// Tween time equals the number of free slots: with 4 slots the move takes 4 s and
				// the walk animation stops after 2 s.
				iTween.MoveTo (gameObject, iTween.Hash (new object[] {
						"position", bus.kidsBusSlots [0].localPosition, "time", bus.kidsBusSlots.Count, "isLocal", true
				}));
				GetComponentInChildren<Animator>().SetTrigger("StartWalking");


				yield return Yielders.Get (bus.kidsBusSlots.Count - 2);

				GetComponentInChildren<Animator>().SetTrigger("StopWalking");	

				// The used slot is removed so the next kid targets the next one, and the kid is
				// recorded among the bus kids.
				bus.kidsBusSlots.RemoveAt (0);
				bus.busKids.Add(gameObject);
		}

		/// <summary>
		/// Remembers the last bus the avatar entered; it is not cleared when the avatar leaves.
		/// </summary>
		void OnTriggerEnter2D(Collider2D collision)
		{
				if (collision.GetComponent<DragableCalterelBus> ()) {
						Debug.Log ("Setting buss");
						bus = collision.gameObject.GetComponent<DragableCalterelBus> ();
				}
		}

		#endregion

		#region Avatar Input

		/// <summary>
		/// A tap does nothing unless the avatar stands in a station zone.
		/// </summary>
		private void AvatarTap()
		{
				if (currentStationZone != null)
				{
						currentStationZone.GetComponent<AvatarDropZone>().TappedAvatar(gameObject);
				}
		}

		/// <summary>
		/// Keeps x, forces z to 0 and sets y to the fixed groundPosition value.
		/// </summary>
		public void PlaceAvatarOnGround()
		{
				if (IsInTheSky())
				{
						float groundPosition = 999;

						transform.position = new Vector3(transform.position.x, groundPosition, 0);
				}
		}

		private void DropInDropZone(GameObject noDropZone)
		{
				AnimTrigger("Idle");
		}

		/// <summary>
		/// The zone is stored before TriggerDrop runs, and the zone's answer is returned.
		/// </summary>
		private bool DropInAvatarZone(GameObject avatarDropZone)
		{
				currentStationZone = avatarDropZone.GetComponent<AvatarDropZone>();

				ResetSpineLayer();
				return (currentStationZone.TriggerDrop(gameObject));
		}

		/// <summary>
		/// MoveBy with -y + groundPosition lands exactly on groundPosition: from y = 5 it moves by
		/// 994 with a bounce over 1 s, then resets the layer.
		/// </summary>
		private void DropAvatarWithGravity()
		{               
				AnimTrigger("StopHanging");

				//Get the position in the worldposition.y
				float groundPosition = 999;           
				iTween.MoveBy(gameObject, iTween.Hash("y", -gameObject.transform.position.y + groundPosition, "time", 1f, "easeType", iTween.EaseType.easeOutBounce, "OnComplete", "ResetSpineLayer"));         
		}

		private void AvatarFinallyDropped()
		{
				AnimTrigger("Idle");
				ResetSpineLayer();
		}

		private void AvatarDrop()
		{                      
				// The avatar leaves any station before the drop is handled.
				ResetCurrentStation(false);

				bool dropped = true;

				PlayDropAudio ();

				if (dropped)
				{                        
						//If the boy is above an object
						if (IsInTheSky())
						{
								//We drop him with gravity
								DropAvatarWithGravity();
						}
						else
						{
								//We let him go
								AvatarFinallyDropped();
						}
				}

		}

		public void DropAvatarFromTheSky()
		{
				if (IsInTheSky())
				{
						DropAvatarWithGravity();
				}
		}

		/// <summary>
		/// Always returns false here, so AvatarDrop takes the AvatarFinallyDropped branch and the
		/// tap check in OnTouchUp depends only on time and distance.
		/// </summary>
		public bool IsInTheSky()
		{
				return false;
		}

		/// <summary>
		/// Unparents the avatar and resets scale to positive x (default facing) times scaleFactor
		/// and rotation to zero before telling the zone, then takes the sorting order from the
		/// child AvatarZOrderSorter.
		/// </summary>
		public void ResetCurrentStation(bool fromButton = false)
		{                      
				if (currentStationZone != null)
				{
						transform.parent = null;
						transform.localScale = new Vector3(1, 1, 1) * scaleFactor;
						transform.eulerAngles = Vector3.zero;

						currentStationZone.RemoveAvatar(gameObject, fromButton);
						currentStationZone = null;

						SpineReorder(GetComponentInChildren<AvatarZOrderSorter>().currentSortingOrder);
				}
		}

		/// <summary>
		/// Moves in world space back to the touch-down position over 0.5 s.
		/// </summary>
		public void ResetAvatarPosition()
		{
				AnimTrigger("Idle");
				iTween.MoveTo(gameObject, draggedSourcePosition, 0.5f);
		}
        
		#endregion

		#region Input Output (Position, Skin, Clothes)

		/// <summary>
		/// This and the Animator wrappers below fetch the component on each call and rely on
		/// spineCharacter having been found in Start.
		/// </summary>
		public void SpineReorder(int order)
		{
				spineCharacter.GetComponent<Renderer>().sortingOrder = order;
		}

		public void ResetTrigger(string trigger)
		{
				spineCharacter.GetComponent<Animator> ().ResetTrigger (trigger);
		}

		public void AnimTrigger(string trigger)
		{
				spineCharacter.GetComponent<Animator>().SetTrigger(trigger);
		}

		public void AnimBool(string variable, bool value)
		{
				spineCharacter.GetComponent<Animator>().SetBool(variable, value);
		}

		public void AnimInt(string variable, int value)
		{
				spineCharacter.GetComponent<Animator>().SetInteger(variable, value);
		}

		/// <summary>
		/// Only clears the walking and dribbling flags, so later StopWalking or StopDribbling calls
		/// send no trigger; the argument is not read.
		/// </summary>
		public void TakeObject(GameObject draggableObject)
		{
				isWalking = false;
				isDribbling = false;
		}

		/// <summary>
		/// Does nothing when nothing is held. An automatic drop plays "StartDropping", locks touch
		/// and finishes after 0.5 s; a drop caused by the user finishes at once and stops
		/// everything.
		/// </summary>
		public void DropObject(bool wasNotTakenByUser = true)
		{                      
				if (heldObject != null) 
				{
						if (wasNotTakenByUser)
						{
								isDropping = true;
								interruptable = false;
								AnimTrigger("StartDropping");
								Invoke("DoDropObject", 0.5f);
						}
						else
						{
								DoDropObject();
								StopEverything();
						}
				}
		}

		/// <summary>
		/// Like the delayed drop in DropObject but with a caller-chosen trigger and delay, and
		/// without locking touch.
		/// </summary>
		public void SpecializeDrop(string animation, float delayToDropObject)
		{
				if(heldObject != null)
				{
						AnimTrigger(animation);
						Invoke("DoDropObject", delayToDropObject);
				}
		}

		/// <summary>
		/// Clears all holding bools and restores interruptable even when heldObject is already
		/// null, e.g. if BusyDrop ran before this Invoke fired.
		/// </summary>
		private void DoDropObject()
		{
				if (heldObject != null)
				{
						SoundManager.Instance.PlaySoundAt("SFXAudio/ItemDropped", transform.position);
						heldObject = null;
						isDropping = false;
				}

				doingSomething = false;

				AnimBool("IsHoldingOneHandObject", false);
				AnimBool("IsHoldingTwoHandsObject", false);
				AnimBool("IsHoldingLeftHandObject", false);
				AnimBool ("IsHoldingShovel", false);
				interruptable = true;


		}

		/// <summary>
		/// Releases the object at once without sound and without touching doingSomething, so the
		/// caller's busy state stays.
		/// </summary>
		public void BusyDrop(string animation)
		{
				if (heldObject != null)
				{
						AnimTrigger(animation);
						heldObject = null;
						AnimBool("IsHoldingOneHandObject", false);
						AnimBool("IsHoldingTwoHandsObject", false);
						AnimBool ("IsHoldingLeftHandObject", false);
						AnimBool ("IsHoldingShovel", false);
						interruptable = true;
				}
		}

		/// <summary>
		/// Same as BusyDrop without firing any animation trigger.
		/// </summary>
		public void NoAnimationDrop()
		{
				if (heldObject != null)
				{
						heldObject = null;
						AnimBool("IsHoldingLeftHandObject", false);
						AnimBool("IsHoldingOneHandObject", false);
						AnimBool("IsHoldingTwoHandsObject", false);
						AnimBool ("IsHoldingShovel", false);
						interruptable = true;
				}
		}

		#endregion

		#region Walking Functions

		public void ResetMoveSpeed()
		{
				AVATAR_SPEED = 3;
		}

		/// <summary>
		/// Speed-based tween, so duration is distance / 3: a 6-unit walk takes 2 s, then
		/// StopWalking resets the animation.
		/// </summary>
		public void WalkTo(Vector3 position)
		{
				if (position != transform.position)
				{
						ResetMoveSpeed();

						isWalking = true;
						AnimTrigger("StartWalking");
						FlipIfNeeded(position);
						iTween.MoveTo(gameObject, iTween.Hash("position", position,
								"speed", AVATAR_SPEED,
								"oncomplete", "StopWalking",
								"easetype", "linear"));
				}
		}

		/// <summary>
		/// On completion StopDribbling clears the flag and fires the "DribbleWalk" trigger again.
		/// </summary>
		public void DribbleTo(Vector3 position)
		{
				if (position != transform.position)
				{
						ResetMoveSpeed();

						isDribbling = true;

						AnimTrigger("DribbleWalk");
						FlipIfNeeded(position);
						iTween.MoveTo(gameObject, iTween.Hash("position", position,
								"speed", AVATAR_SPEED,
								"oncomplete", "StopDribbling",
								"easetype", "linear"));
				}
		}

		public void SetLastTapToNow()
		{
				lastTap = Time.fixedTime;
		}

		/// <summary>
		/// Marks the avatar busy and counts as a tap for the ALONE_DELAY timer; if interrupted by
		/// StopEverything, the speed stays at 20 until a later ResetMoveSpeed.
		/// </summary>
		public IEnumerator RunOnPath(List<Vector3> path, string actionAfter)
		{
				// An active rope jump is stopped and given 1 s to end before walking.
				if (isJumpingRope)
				{
						StopRopeJumping();
						yield return Yielders.Get(1f);
				}

				doingSomething = true;
				SetLastTapToNow();

				AVATAR_SPEED = 20;
				yield return StartCoroutine(WalkOnPath(path));
				yield return Yielders.Get(0.5f);
				AnimTrigger("Idle");

				// "Whisper" plays the whisper sound and fires "Talk" twice, 0.5 s apart; any other
				// value just ends in Idle.
				if (actionAfter == "Whisper")
				{
						SoundManager.Instance.PlaySoundAt("SFXAudio/avatars-chuchotent", transform.position);
						AnimTrigger("Talk");
						yield return Yielders.Get(0.5f);
						AnimTrigger("Talk");
				}

				doingSomething = false;

				ResetMoveSpeed();
		}

		public void PlayWalkAudio()
		{
				// Chooses the boy or girl walk sound by isMale, with a per-gender count, and
				// passes the avatar's x position.
				SoundManager.Instance.PlayAudioWithRandomVariance(isMale ? "SFX_Avatar_Walk_Boy" : "SFX_Avatar_Walk_Girl", isMale ? 10 : 9, -1, false, transform.position.x);
		}

		public void PlayVoice()
		{
				if(!isTeacher){
						SoundManager.Instance.PlayAudioWithRandomVariance(isMale ? "SFX_Avatar_Selection_L2_Boy" : "SFX_Avatar_Selection_L2_Girl", isMale ? 10 : 7, -1, true, transform.position.x);
				}
				else{
						SoundManager.Instance.PlayAudioWithRandomVariance("SFX_Avatar_Selection_L2_Teacher", 5, -1, true, transform.position.x);
				}
		}

		public void PlayDropAudio()
		{
				// Reuses the walk sounds, passing 999 where PlayWalkAudio passes the x position.
				SoundManager.Instance.PlayAudioWithRandomVariance(isMale ? "SFX_Avatar_Walk_Boy" : "SFX_Avatar_Walk_Girl", isMale ? 10 : 9, -1, false, 999);
		}

		/// <summary>
		/// Plays the shared selection sound, then the gender or teacher voice from PlayVoice.
		/// </summary>
		public void PlaySelectionAudio()
		{
				SoundManager.Instance.PlayAudioWithRandomVariance("SFX_Avatar_Selection_L1", 13, -1, false, 999);
				PlayVoice();
		}

		/// <summary>
		/// Clears a leftover "StopWalking" trigger first so it cannot end the new walk at once. An
		/// empty path only waits one frame.
		/// </summary>
		public IEnumerator WalkOnPath(List<Vector3> path)
		{
				ResetTrigger ("StopWalking");

				if (isJumpingRope)
				{
						StopRopeJumping();
						yield return Yielders.Get(2f);
				}

				if (path.Count > 0)
				{                      
						isWalking = true;
						AnimTrigger("StartWalking");
						// Faces the final point, not the first, for the whole path.
						FlipIfNeeded(path[path.Count - 1]);

						// Several points use an iTween path; a single point is a plain move.
						if (path.Count > 1)
						{
								iTween.MoveTo(gameObject, iTween.Hash("path", path.ToArray(),
										"speed", AVATAR_SPEED,
										"easetype", "linear"));
						}
						else
						{
								iTween.MoveTo(gameObject, iTween.Hash("position", path[0],
										"speed", AVATAR_SPEED,
										"easetype", "linear"));
						}

						// Polls each frame until within 0.3 units of the last point, then stops
						// the walk animation.
						do
						{
								yield return Yielders.EndOfFrame;
						}
						while (Vector3.Distance(transform.position, path[path.Count - 1]) > 0.3f);
						StopWalking();
				}
				yield return Yielders.EndOfFrame;
		}

		/// <summary>
		/// Moving right gives a negative x scale, so unflipped art faces left; an equal x counts as
		/// left. Y and z scale are also set to scaleFactor.
		/// </summary>
		public void FlipIfNeeded(Vector3 position)
		{
				if (position.x > transform.position.x)
				{
						transform.localScale = new Vector3(-1, 1, 1) * scaleFactor;
				}
				else
				{
						transform.localScale = new Vector3(1, 1, 1) * scaleFactor;
				}
		}

		/// <summary>
		/// StopEverything calls this on every touch, so the guard keeps the trigger from firing
		/// when the avatar isn't walking.
		/// </summary>
		public void StopWalking()
		{
				if (isWalking == false)
				{
						return;
				}

				isWalking = false;
				AnimTrigger("StopWalking");
		}

		private void StopDribbling()
		{
				if (isDribbling == false)
				{
						return;
				}

				isDribbling = false;
				AnimTrigger("DribbleWalk");
		}

		/// <summary>
		/// Looks up a component by its type name string on the held object.
		/// </summary>
		public bool IsHolding(string objectToCheck)
		{
				if (heldObject == null)
				{
						return false;
				}
				return (heldObject.GetComponent(objectToCheck) != null);
		}

		public GameObject GetHeld()
		{
				return heldObject;
		}
		#endregion

		#region Pre Animation Functions
		/// <summary>
		/// Returns without effect while holding, busy or barred from taking objects. It keeps
		/// turning toward xPosition on every call, but stops everything and fires the trigger only
		/// on the first call.
		/// </summary>
		public void TryAnticipating(float xPosition)
		{
				if (heldObject != null)
				{
						return;
				}

				if (doingSomething == true)
				{
						return;
				}

				if (cantTakeObject == true)
				{
						return;
				}

				FlipIfNeeded(new Vector3(xPosition, 0f, 0f));

				if (anticipating == true)
				{
						return;
				}

				anticipating = true;
				StopEverything();
				AnimTrigger("StartAnticipating");
		}

		public void StopAnticipating()
		{
				if (anticipating == false)
				{
						return;
				}

				anticipating = false;
				AnimTrigger("StopAnticipating");
		}
		#endregion

		/// <summary>
		/// Every condition must hold. Example: tapped at t = 100 gives false at t = 120 and, if
		/// nothing else blocks, true at t = 131.
		/// </summary>
		public bool CanBeControlled()
		{
				if (lastTap != -1 && (Time.fixedTime - lastTap < ALONE_DELAY))
				{
						return false;
				}

				if (isWalking == true)
				{
						return false;
				}

				if (InDrag == true)
				{
						return false;
				}

				if (doingSomething == true)
				{
						return false;
				}

				if (currentStationZone != null)
				{
						return false;
				}

				if (anticipating)
				{
						return false;
				}

				if (GetHeld() != null)
				{
						return false;
				}

				return true;
		}

		#region Avatar Customization

		/// <summary>
		/// Spawns the "&lt;name&gt;Sweater" resource ("Licorne" uses "Unicorn") one unit above the
		/// avatar and flings it over 0.5 s. With direction 1 and distance 3 it passes (x-1.5, y+2)
		/// and ends at (x-3, y-1.5). Returns null when no clothes are worn.
		/// </summary>
		private GameObject ThrowClothesAway()
		{                      
				GameObject thrownClothes = null;
				if (clothesName != string.Empty)
				{
						string name = clothesName;

						if (name == "Licorne")
						{
								name = "Unicorn";
						}

						thrownClothes = (GameObject)Instantiate(Resources.Load("" + name + "Sweater"));
						thrownClothes.transform.position = transform.position + new Vector3(0, 1, 0);

						int direction = UnityEngine.Random.Range(0, 100) < 50 ? 1 : -1;
						float distance = UnityEngine.Random.Range(2.0f, 4.0f);

						thrownClothes.GetComponent<SpriteRenderer>().sortingLayerName = "DraggedItem";
						iTween.MoveTo(thrownClothes, iTween.Hash("path", new Vector3[] { thrownClothes.transform.position - new Vector3(direction * distance / 2, -2.0f, 0f), thrownClothes.transform.position - new Vector3(direction * distance, 1.5f, 0f) }, "time", 0.5f, "easetype", "linear"));
				}

				return thrownClothes;
		}

		public void SetClothes(string name)
		{
				clothesName = name;
		}

		/// <summary>
		/// Only stores the name; Start, TurnAround or SetDefaultClothes apply a skin to the
		/// skeleton.
		/// </summary>
		public void SetSkin(string skinName)
		{
				currentSkin = skinName;
		}

		public void SetName(string name)
		{
				avatarName = name;
		}

		#endregion

		/// <summary>
		/// Runs after the base drag input so the avatar follows the finger each frame, then fixes
		/// the held object's draw order.
		/// </summary>
		private void LateUpdate()
		{
				Vector3 pos = WorldPosition + decalDrag;
				float maxAbovePosition = 4.1f;

				if (IsTeacher)
				{
						maxAbovePosition = 2.3f;
				}

				//Drag (from multipletouchdragable)
				if (inDrag)
				{
						pos += offsetWhileInDrag;

						if (pos != Vector3.zero)
						{
								// A zero result keeps the previous destination.
								destPos = pos;
						}


						if (isTeacher == true)
						{
								//GROUND && CORRIDOR ( - 7f)
								destPos.y = Mathf.Clamp(destPos.y, -7f, maxAbovePosition);

						}

						// Vector3.Lerp clamps its factor to 1, so at 60 fps the avatar covers
						// about 83% of the gap per frame and at 50 fps or below it snaps to the
						// target.
						transform.position = Vector3.Lerp(transform.position, destPos, Time.deltaTime * 50);
						OnDrag();
				}
				FixHeldObjectPosition();
		}

		/// <summary>
		/// Applies only while the held object has no running tween. With a base order of 5 and
		/// three renderers: in front 15, 16, 17; from behind -5, -6, -7.
		/// </summary>
		private void FixHeldObjectPosition()
		{
				if (heldObject != null && iTween.Count(heldObject) == 0)
				{
						Transform currentHand = leftHandPivot;

						for (int index = 0; index < heldObject.GetComponentsInChildren<Renderer>().Length; index++)
						{
								Renderer sprite = heldObject.GetComponentsInChildren<Renderer>()[index];

								if (facingCamera == true)
								{
										sprite.sortingOrder = spineCharacter.GetComponent<Renderer>().sortingOrder + 10 + index;
								}
								else
								{
										sprite.sortingOrder = spineCharacter.GetComponent<Renderer>().sortingOrder - 10 - index;
								}
						}
				}
		}

		public void SetWalkAndDribbleToFalse()
		{
				isWalking = false;
				isDribbling = false;
		}

		/// <summary>
		/// Front and back skins follow a naming rule: for base "Girl" with clothes "Alien",
		/// "GirlAlien" turns away to "GirlAlienBack" and back to "GirlAlien". The skin is applied
		/// only if the skeleton has it, but facingCamera changes either way.
		/// </summary>
		public void TurnAround(bool faceFront)
		{
				facingCamera = faceFront;

				string newSkinName = currentSkin;
				if (faceFront)
				{
						if (newSkinName == "CookBack")
						{
								newSkinName = "Cook";
						}
						else if (newSkinName.Contains ("ChineseNewYearBack")) {
								newSkinName = defaultSkin + "ChineseNewYear";
						}
						else if (newSkinName.Contains("Back"))
						{
								newSkinName = defaultSkin + clothesName;
						}
				}
				else
				{
						if (newSkinName == "Cook")
						{
								newSkinName = "CookBack";
						}
						else if (!newSkinName.Contains("Back"))
						{
								// Aprons, Chinese New Year and white coats have their own back
								// skins instead of clothesName + "Back".
								if (clothesName.Contains("Apron")) {
										newSkinName = defaultSkin + "ApronBack";
								}
								else if (newSkinName.Contains ("ChineseNewYear")) {
										newSkinName = defaultSkin + "ChineseNewYearBack";
								}
								else if(newSkinName.Contains("WhiteCoat")){
										newSkinName = defaultSkin + "WhiteCoatBack";
								}
								else {
										newSkinName = defaultSkin + clothesName + "Back";
								}
						}
				}

				if (spineCharacter.GetComponent<SkeletonAnimator>().skeleton.Data.FindSkin(newSkinName) != null)
				{
						currentSkin = newSkinName;
						spineCharacter.GetComponent<SkeletonAnimator>().skeleton.SetSkin(currentSkin);
						spineCharacter.GetComponent<SkeletonAnimator>().skeleton.SetToSetupPose();
						// Facing away with glasses skips RefreshAccessory, so the setup-pose reset
						// leaves the glasses off the back view.
						if (!faceFront && accessoryName == "Glasses")
						{
								return;
						}
						RefreshAccessory();
				}
		}

		/// <summary>
		/// Finds spineCharacter itself so it works even before Start. "Bonnet" and "Casquette" go
		/// to the "HatFront" slot, "Glasses" to "GlassesBoutique"; an empty name leaves the
		/// skeleton unchanged.
		/// </summary>
		public void RefreshAccessory()
		{
				if (spineCharacter == null) 
				{
						spineCharacter = transform.Find("SpineCharacter").gameObject;
				}

				string attachmentName = string.Empty;
				string slot = "HatFront";

				if (accessoryName == "Bonnet")
				{
						attachmentName = "Bonnet";
				}

				if (accessoryName == "Casquette")
				{
						attachmentName = "Casquette";
				}

				if (accessoryName == "Glasses")
				{
						attachmentName = "Glasses";
						slot = "GlassesBoutique";
				}

				if (accessoryName != string.Empty)
				{
						spineCharacter.GetComponent<SkeletonAnimator>().skeleton.SetAttachment(slot, attachmentName);
				}
		}

		public void PlayHappyAudio()
		{
				SoundManager.Instance.PlayAudioWithRandomVariance(isMale ? "SFX_Avatar_Happy_Boy" : "SFX_Avatar_Happy_Girl", 7, -1, false, 999);
		}

		public void PlaySadAudio()
		{
				SoundManager.Instance.PlayAudioWithRandomVariance(isMale ? "SFX_Avatar_Sad_Boy" : "SFX_Avatar_Sad_Girl", isMale ? 6 : 8, -1, false, 999);
		}

		/// <summary>
		/// Removes every listed token in turn, e.g. "GirlApronFront" becomes "Girl".
		/// </summary>
		private string RemoveShirtNames(string name)
		{
				string[] shirtNames = { "Alien", "Licorne", "Omega", "ApronFront", "ApronBack", "ChineseNewYear", "Sick", "Feverish" };

				foreach (string shirt in shirtNames)
				{
						name = name.Replace(shirt, String.Empty);
				}

				return name;
		}

		/// <summary>
		/// StopEverything runs before doingSomething is set true, because it sets doingSomething
		/// false. Locking the drag and disabling the collider keep the player from grabbing the
		/// avatar mid-jump.
		/// </summary>
		public void RopeJumping()
		{
				if (!isJumpingRope)
				{
                        IsLock = true;
                        GetComponent<BoxCollider2D>().enabled = false;
						StopEverything();
						doingSomething = true;
						isJumpingRope = true;
						isWalking = false;

						
						spineCharacter.GetComponent<Animator>().SetTrigger("LoadingJumpHallway");
                        StartCoroutine("JumpingRopeSound");
                        
						avatarPositionJumpingRope = transform.position;
				}
		}

        /// <summary>
        /// Replays the rope sound until the total played length reaches 5 s: a 2 s clip plays three
        /// times (6 s), then the jump stops itself.
        /// </summary>
        IEnumerator JumpingRopeSound()
        {
            float timer = 0;

            while (timer < 5)
            {
                float length = SoundManager.Instance.PlaySound("Homepage/Sounds/CordeDanser");
                timer += length;

                yield return Yielders.Get(length);
            }
            StopRopeJumping();
        }

        public void StopRopeJumping()
		{
            // Stopping by name works because RopeJumping started the coroutine by name.
            StopCoroutine("JumpingRopeSound");

			if (isJumpingRope)
			{
                SoundManager.Instance.StopSound();

				spineCharacter.GetComponent<Animator>().SetTrigger("LoadingJumpToIdle");
				isJumpingRope = false;

				if (OnStopRopeJumping != null)
				{
						OnStopRopeJumping();

				}
                
				// Control comes back 2 s later, once the landing animation has time to play.
				Invoke("CanActAfterJumpRope", 2);

			}
			else if (forceStopRopeAnimation)
			{
					spineCharacter.GetComponent<Animator>().SetTrigger("LoadingJumpToIdle");
					forceStopRopeAnimation = false;
			}
		}

        /// <summary>
        /// Undoes the lock, busy flag and collider change that RopeJumping set.
        /// </summary>
        void CanActAfterJumpRope()
        {
            IsLock = false;
            doingSomething = false;
            GetComponent<BoxCollider2D>().enabled = true;
        }

		public void SetDefaultClothes(GameObject clothes)
		{
				defaultClothes = clothes;

				// Must run before clothesName is cleared, because it reads clothesName to choose
				// the sweater to spawn.
				ThrowClothesAway();
				clothesName = string.Empty;
				currentSkin = defaultSkin;
				spineCharacter.GetComponent<SkeletonAnimator>().skeleton.SetSkin(currentSkin);
				spineCharacter.GetComponent<SkeletonAnimator>().skeleton.SetToSetupPose();
				RefreshAccessory();
		}

		/// <summary>
		/// Returns the left hand pivot for the caller to use, or null when the avatar is busy or
		/// still in the 5 s cooldown.
		/// </summary>
		public Transform StopAndWashHands()
		{
				if (doingSomething == false && canWashHands)
				{                      
						StopEverything();
						AnimTrigger("StartAnticipating");
						doingSomething = true;
						return leftHandPivot;
				}

				return null;
		}

		public void StopWashingHands()
		{
				AnimTrigger("StopAnticipating");
				canWashHands = false;
				doingSomething = false;
				// Hand washing is refused for 5 s after it ends.
				Invoke("ResetWashHands", 5);
		}

		private void ResetWashHands()
		{
				canWashHands = true;
		}

		/// <summary>
		/// Shows a skin without storing it, so TurnAround and later changes still start from
		/// currentSkin.
		/// </summary>
		public void FastSkinChange(string skinName)
		{
				spineCharacter.GetComponent<SkeletonAnimator>().skeleton.SetSkin(skinName);
				spineCharacter.GetComponent<SkeletonAnimator>().skeleton.SetToSetupPose();
		}


		/// <summary>
		/// Teachers wear nothing, shirts are always allowed, and hats are refused only on a
		/// "Chinese" skin.
		/// </summary>
		public bool CanWearThis(bool isTshirt, bool isHat)
		{
				if (IsTeacher)
				{
						return (false);
				}

				if (isTshirt)
				{
						return true;
				}

				if (currentSkin.Contains("Chinese") && isHat)
				{
						return false;
				}

				return true;
		}

		public void RemoveBandages()
		{

				Skeleton skel = spineCharacter.GetComponent<SkeletonAnimator>().skeleton;

				skel.SetAttachment("ForearmLBandage", null);
				skel.SetAttachment("ForearmRBandage", null);
				skel.SetAttachment("LegLBandage", null);
				skel.SetAttachment("LegRBandage", null);
				skel.SetAttachment ("HeadBump", null);
				skel.SetAttachment("LegsSittingFrontBandageLeft", null);
				skel.SetAttachment("LegsSittingFrontBandageRight", null);
		}

		/// <summary>
		/// Needs cure step 2 or forceCure and a current ailment. Leg bandages come in sitting and
		/// standing forms chosen by doingSomething or forceSit, and the other form is removed so
		/// only one shows; a NULL bone changes nothing.
		/// </summary>
		public void FixBones(bool forceSit = false, bool forceCure = false)
		{
				if (cureStep < 2 && !forceCure)
						return;

				if (ailment == AILMENTS.NULL)
				{
						return;
				}

				BROKEN_BONES bone = GetBrokenBones();

				string boneSlot = string.Empty;
				string attachment = string.Empty;

				string toRemove = string.Empty;

				if (bone == BROKEN_BONES.HEAD)
				{
						boneSlot = "HeadBandage";
						attachment = "Accessories/HeadBandage";
				}

				if (bone == BROKEN_BONES.LEFTARM)
				{
						boneSlot = "ForearmLBandage";
						attachment = "Generic/Forearm";
				}

				if (bone == BROKEN_BONES.RIGHTARM)
				{
						boneSlot = "ForearmRBandage";
						attachment = "Generic/Forearm";
				}

				if (bone == BROKEN_BONES.LEFTLEG)
				{
						if (doingSomething || forceSit)
						{
								boneSlot = "LegsSittingFrontBandageLeft";
								attachment = "LegsSittingFrontBandageLeft";
								toRemove = "LegLBandage";
						}
						else
						{                                     
								boneSlot = "LegLBandage";                            
								attachment = "Accessories/LegBandage";
								toRemove = "LegsSittingFrontBandageLeft";
						}
				}

				if (bone == BROKEN_BONES.RIGHTLEG)
				{
						if (doingSomething || forceSit) {
								boneSlot = "LegsSittingFrontBandageRight";
								attachment = "LegsSittingFrontBandageRight";
								toRemove = "LegRBandage";
						} else {                                     
								boneSlot = "LegRBandage";
								attachment = "Accessories/LegBandage";
								toRemove = "LegsSittingFrontBandageRight";
						}
				}

				if (toRemove != string.Empty)
				{
						SpineCharacter.GetComponent<SkeletonAnimator>().skeleton.SetAttachment(toRemove, null);
				}

				if (boneSlot != string.Empty)
				{
						SpineCharacter.GetComponent<SkeletonAnimator>().skeleton.SetAttachment(boneSlot, attachment);
				}
		}

		/// <summary>
		/// The step never goes down and is capped at 3: with cureStep 2, DoCure(1) stays at 2 and
		/// DoCure(5) becomes 3.
		/// </summary>
		public void DoCure(int step, bool refixBones = true)
		{
				if (step < cureStep)
				{
						step = cureStep;
				}

				if (step > 3)
				{
						step = 3;
				}

				Skeleton skel = spineCharacter.GetComponent<SkeletonAnimator>().skeleton;

				cureStep = step;

				// Step 1 removes the sweat; step 2 also fades the sickness color to half alpha and
				// bandages a broken bone.
				if (step >= 1)
				{
						skel.SetAttachment("HeadSicknessSweat", null);
				}

				if (step >= 2) {						
						skel.FindSlot("HeadSicknessColor").A = 0.5f;

						if (ailment == AILMENTS.BROKENBONES && refixBones) {		
								FixBones();
						}
				}

				// Step 3 is the full cure: it clears the ailment, its cure progress and every
				// bandage, so later FixBones calls return early and a new ailment starts uncured.
				if (step == 3)
				{
						ailment = AILMENTS.NULL;
						cureStep = 0;

						RemoveBandages();
								AnimTrigger("Expression/Happy");

				}
		}

		/// <summary>
		/// A healthy avatar has a 10% chance to get a scratch, which then stays and is redrawn on
		/// each later call. INVINCIBLE is stored but gets no sickness visuals.
		/// </summary>
		public void InflictAilment(AILMENTS toInflict)
		{
				Skeleton skel = spineCharacter.GetComponent<SkeletonAnimator>().skeleton;

				if (ailment == AILMENTS.NULL && UnityEngine.Random.Range(0, 100) < 10)
				{
						scratches = UnityEngine.Random.Range(0, 100) < 50 ? 0 : 1;
				}

				if (scratches == 0)
				{
						skel.SetAttachment("HeadScratch01", "Sickness/HeadScratch");
				}

				if (scratches == 1)
				{
						skel.SetAttachment("HeadScratch02", "Sickness/HeadScratch");
				}

				ailment = toInflict;

				if (ailment == AILMENTS.INVINCIBLE)
				{
						return;
				}

				string toAdd = string.Empty;

				if (toInflict == AILMENTS.SICK)
				{
						toAdd = "Sick";
				}

				if (toInflict == AILMENTS.FEVER)
				{
						toAdd = "Fever";
				}

				if (toInflict == AILMENTS.BROKENBONES)
				{
						toAdd = "Brokenbone";

						// A bone is rolled only once, from the first five enum values, and is kept
						// for later breaks.
						if (brokenBones == BROKEN_BONES.NULL)
						{
								int rand = UnityEngine.Random.Range(0, 5);
								brokenBones = (BROKEN_BONES)rand;
						}

                        if (brokenBones == BROKEN_BONES.HEAD)
                        {
                              skel.SetAttachment("HeadBump", "HeadBump");
                        }
				}

				skel.SetAttachment("HeadSicknessColor", toAdd);
				skel.SetAttachment("HeadSicknessSweat", "Sickness/HeadSweat");

				StartCoroutine(GetSadAfterAFrame());

				// A new ailment on a partly cured avatar at once shows the visuals for the cure
				// progress it already has.
				if (cureStep > 0)
				{
						DoCure(cureStep);
				}
		}

		public int HasScratches()
		{
				return (scratches);
		}

		private IEnumerator GetSadAfterAFrame()
		{
				yield return Yielders.EndOfFrame;
				AnimTrigger("Expression/Sad");
		}

		public int GetCureStep()
		{
				return cureStep;
		}

		public void BreakBone(BROKEN_BONES toBreak)
		{
				brokenBones = toBreak;
		}

		public BROKEN_BONES GetBrokenBones()
		{
				return (brokenBones);
		}

		public AILMENTS GetAilment()
		{
				return ailment;
		}

		/// <summary>
		/// Exact match only, so a cure of NULL matches only a healthy avatar.
		/// </summary>
		public bool CanCure(AILMENTS cureType)
		{
				return (cureType == ailment);
		}
}

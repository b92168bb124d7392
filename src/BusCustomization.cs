/*
 * Applies the current kid's saved bus look, read from AccountManager, to either the 2D bus or the
 * first-person 3D bus, depending on isFpsBus. OnEnable records the active scene and then runs one
 * of two fixed sequences: load the saved indices into fields, then apply colours, tires and
 * stickers (2D), or hull colours, steering parts, bobble head and decoration (3D). Saved indices
 * below zero fall back to palette entry 0 or leave the part as it is. When a Customization object
 * is assigned, spawned stickers and parts are handed to it.
 */
using UnityEngine;
using System.Collections.Generic;

public class BusCustomization : MonoBehaviour {

	public bool isFpsBus = false;
	[Header("----------------------2D----------------------")]
	public paintColors[] busColors = new paintColors [8];
	public SpriteRenderer[] primaryHullcolor;
	public SpriteRenderer[] secondaryHullcolor;
	public SpriteRenderer[] doorLines;
	public SpriteRenderer[] windows;
	public SpriteRenderer sideLine;
	public SpriteRenderer underBusLine;
	public List<GameObject> allStickers = new List<GameObject>();
	/// <summary>
	/// One flag per sticker index, set when that sticker is spawned, so a sticker is not spawned
	/// twice in one pass.
	/// </summary>
	bool[] placedStickers = new bool[8];
	public GameObject[] wheelRenderers;
	int savedColor;
	int savedTire;

	//----------------------3D----------------------
	[Header("----------------------3D----------------------")]
	public MeshRenderer[] hullMeshes;
	public BusDriving busDrivingRef;

	public GameObject hornGameObject;
	public GameObject wheelLit;
	public GameObject wheelShadow;

	public int wantedBobbleHead;
	public Transform bobbleHeadPosition;
	GameObject spawnedBobbleHead;

	public int wantedDecoration;
	public Transform decorationPosition;
	GameObject spawnedDecoration;

	public Customization customizationGO;
	public GameObject busDoor;

	UnityEngine.SceneManagement.Scene currentScene;

	int wantedSteering;

	void OnEnable () {
		// The scene is read before Init because SetStickers checks the scene name.
		currentScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();

		if (!isFpsBus) {
			Init();
		}
		else{
			InitFps();
		}
	}

	public void Init(){
		Load2DCustomSettings();
		SetColors();
		SetTire();
		SetStickers();
	}

	/// <summary>
	/// Must run before SetColors and SetTire, which only read savedColor and savedTire.
	/// </summary>
	private void Load2DCustomSettings(){
		savedColor = AccountManager.Instance.CurrentKid.state.currentKidBusColor;
		savedTire = AccountManager.Instance.CurrentKid.state.currentKidTire;
	}

	/// <summary>
	/// Rebuilds every sticker from saved state: destroys the sticker objects and clears the flags,
	/// then spawns one prefab "Stickers/Sticker{i}" for each unlocked index whose saved position is
	/// not the (-1000,-1000,-1000) marker.
	/// </summary>
	public void SetStickers(){
		if (allStickers.Count > 0){
			for (int i = 0; i < allStickers.Count; i++){
				Destroy(allStickers[i]);
			}
			for (int i = 0; i < placedStickers.Length; i++){
				placedStickers[i] = false;
			}
		}

		KidState kidState = AccountManager.Instance.CurrentKid.state;
		// Loops over kidUnlockedStickers.Count, so stickerPositions, doorStickers and
		// placedStickers are indexed with the same i and must be at least that long.
		if (kidState.stickerPositions != null){
			for (int i = 0; i < kidState.kidUnlockedStickers.Count; i++){
				if (kidState.kidUnlockedStickers[i] && kidState.stickerPositions[i] != new Vector3(-1000, -1000, -1000)){
					Debug.Log(kidState.stickerPositions[i]);

					if(!placedStickers[i]){
						GameObject newSticker = Instantiate(Resources.Load("Stickers/Sticker" + i), transform) as GameObject;

						if (AccountManager.Instance.CurrentKid.state.doorStickers[i]){
							// Door stickers are reparented before localPosition is set, so their
							// saved position is taken relative to the door.
							newSticker.transform.SetParent(busDoor.transform);
						}
						allStickers.Add(newSticker);
						
						newSticker.transform.localPosition = AccountManager.Instance.CurrentKid.state.stickerPositions[i];
						newSticker.GetComponent<DragableStickers>().customRef = customizationGO;
						newSticker.GetComponent<DragableStickers>().stickerIndex = i;
						placedStickers[i] = true;
						
						if (currentScene.name == "WheelsOnTheBusLevelSelection"){
							newSticker.GetComponent<SpriteRenderer>().sortingLayerName = "Foreground";
						}

						if(customizationGO != null){
							// Arrays are reference types, so Customization shares this same flag
							// array rather than a copy.
							customizationGO.placedStickers = placedStickers;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// savedColor picks a busColors entry; -1 or below uses entry 0. For example, savedColor 3
	/// takes every sprite colour from busColors[3]. A value of 8 or more is outside the 8-entry
	/// default array.
	/// </summary>
	public void SetColors(){
		if (savedColor > -1){
			for (int i = 0; i < primaryHullcolor.Length; i++){
				primaryHullcolor[i].color = busColors[savedColor].mainColor;
			}
			for (int i = 0; i < secondaryHullcolor.Length; i++){
				secondaryHullcolor[i].color = busColors[savedColor].secondaryColor;
			}
			for (int i = 0; i < windows.Length; i++){
				windows[i].color = busColors[savedColor].windows;
			}
			for (int i = 0; i < doorLines.Length; i++){
				doorLines[i].color = busColors[savedColor].doorLines;
			}

			sideLine.color = busColors[savedColor].sideLine;
			underBusLine.color = busColors[savedColor].busUnder;

		}
		else{
			for (int i = 0; i < primaryHullcolor.Length; i++){
				primaryHullcolor[i].color = busColors[0].mainColor;
			}
			for (int i = 0; i < secondaryHullcolor.Length; i++){
				secondaryHullcolor[i].color = busColors[0].secondaryColor;
			}
			for (int i = 0; i < windows.Length; i++){
				windows[i].color = busColors[0].windows;
			}
			for (int i = 0; i < doorLines.Length; i++){
				doorLines[i].color = busColors[0].doorLines;
			}

			sideLine.color = busColors[0].sideLine;
			underBusLine.color = busColors[0].busUnder;
		}
	}

	/// <summary>
	/// Loads texture "Tires/Wheel_{savedTire}" into each wheel's SkinnedMeshRenderer, or
	/// "Tires/Wheel_0" when savedTire is below zero.
	/// </summary>
	void SetTire(){
		if (savedTire > -1){
			for (int i = 0; i < wheelRenderers.Length; i++){
				wheelRenderers[i].GetComponent<SkinnedMeshRenderer>().material.mainTexture = Resources.Load("Tires/Wheel_" + savedTire.ToString()) as Texture;
			}
		}
		else{
			for (int i = 0; i < wheelRenderers.Length; i++){
				wheelRenderers[i].GetComponent<SkinnedMeshRenderer>().material.mainTexture = Resources.Load("Tires/Wheel_0") as Texture;
			}
		}
	}

	public void InitFps(){
		Load3DCustomizationSettings();
		SetHullColors();
		SetSteering();
		SetBobbleHead();
		SetDecoration();
	}

	/// <summary>
	/// Unlike the 2D path, the tire is not loaded here; steering, bobble head and decoration
	/// indices are.
	/// </summary>
	private void Load3DCustomizationSettings(){
		savedColor = AccountManager.Instance.CurrentKid.state.currentKidBusColor;
		wantedSteering = AccountManager.Instance.CurrentKid.state.currentKidSteeringInteger;
		wantedBobbleHead = AccountManager.Instance.CurrentKid.state.currentKidBobbleHeadInteger;
		wantedDecoration = AccountManager.Instance.CurrentKid.state.currentKidDecorationInteger;
	}

	/// <summary>
	/// Maps palette fields onto the hull shader's four colour slots: _Color01 under-bus, _Color02
	/// door lines, _Color03 secondary, _Color04 main.
	/// </summary>
	public void SetHullColors(){
		if (savedColor > -1){
			for (int i = 0; i < hullMeshes.Length; i++){
				hullMeshes[i].material.SetColor("_Color01", busColors[savedColor].busUnder);
				hullMeshes[i].material.SetColor("_Color02", busColors[savedColor].doorLines);
				hullMeshes[i].material.SetColor("_Color03", busColors[savedColor].secondaryColor);
				hullMeshes[i].material.SetColor("_Color04", busColors[savedColor].mainColor);
			}
		}
		else{
			for (int i = 0; i < hullMeshes.Length; i++){
				hullMeshes[i].material.SetColor("_Color01", busColors[0].busUnder);
				hullMeshes[i].material.SetColor("_Color02", busColors[0].doorLines);
				hullMeshes[i].material.SetColor("_Color03", busColors[0].secondaryColor);
				hullMeshes[i].material.SetColor("_Color04", busColors[0].mainColor);
			}
		}
	}

	/// <summary>
	/// With wantedSteering below zero the placeholder horn and wheel objects stay as they are.
	/// </summary>
	void SetSteering(){
		if (wantedSteering > -1){
			InstantiateHorn();
			InstantiateSteeringWheel();
			InstantiateSteeringShadow();

			if(customizationGO != null){
				customizationGO.SetSavedSteering(hornGameObject, wheelLit, wheelShadow);
			}
		}
	}

	void InstantiateHorn(){
		// Loads prefab "SteeringWheel{n}/Horn", so wantedSteering 2 gives "SteeringWheel2/Horn",
		// placed at the old horn's position and rotation.
		GameObject obj = Instantiate(Resources.Load("SteeringWheel" + wantedSteering.ToString() + "/Horn"), hornGameObject.transform.position, hornGameObject.transform.rotation, hornGameObject.transform) as GameObject;
		// The new object is spawned under the old one, so it is moved to the old one's parent
		// before the old is destroyed; otherwise Destroy would remove it too.
		obj.transform.parent = hornGameObject.transform.parent;
		obj.transform.localScale = hornGameObject.transform.localScale;
		GameObject old = hornGameObject;
		Destroy(old);
		hornGameObject = obj;
	}

	void InstantiateSteeringWheel(){
		GameObject obj = Instantiate(Resources.Load("SteeringWheel" + wantedSteering.ToString() + "/WheelLit"), wheelLit.transform.position, wheelLit.transform.rotation, wheelLit.transform) as GameObject;
		obj.transform.parent = wheelLit.transform.parent;
		obj.transform.localScale = wheelLit.transform.localScale;
		GameObject old = wheelLit;
		Destroy(old);
		wheelLit = obj;
		// BusDriving receives the new wheel so it refers to the replacement, not the destroyed
		// object.
		busDrivingRef.steeringWheel = obj;
	}

	void InstantiateSteeringShadow(){
		GameObject obj = Instantiate(Resources.Load("SteeringWheel" + wantedSteering.ToString() + "/WheelShadow"), wheelShadow.transform.position, wheelShadow.transform.rotation, wheelShadow.transform) as GameObject;
		obj.transform.parent = wheelShadow.transform.parent;
		obj.transform.localScale = wheelShadow.transform.localScale;
		GameObject old = wheelShadow;
		Destroy(old);
		wheelShadow = obj;
		busDrivingRef.steeringShadowWheel = obj;
	}

	void SetBobbleHead(){
		if (wantedBobbleHead > -1){
			GameObject obj;
			// Without Customization, spawnedBobbleHead ensures a single figurine across repeated
			// enables; with Customization, its bobbleHead field plays that role and receives the
			// new object.
			if (customizationGO == null && spawnedBobbleHead == null){
				obj = spawnedBobbleHead = Instantiate(Resources.Load("BobbleHeads/Figurine" + wantedBobbleHead.ToString()), bobbleHeadPosition.position, bobbleHeadPosition.rotation, bobbleHeadPosition) as GameObject;
			}
			else if (customizationGO != null && customizationGO.bobbleHead == null){
				obj = Instantiate(Resources.Load("BobbleHeads/Figurine" + wantedBobbleHead.ToString()), bobbleHeadPosition.position, bobbleHeadPosition.rotation, bobbleHeadPosition) as GameObject;
				if (customizationGO != null){
					customizationGO.SetSavedBobbleHead(obj);
				}
			}
		}
	}

	/// <summary>
	/// Same rules as SetBobbleHead, using "Decorations/Decoration{n}" and Customization's
	/// decoration field.
	/// </summary>
	public void SetDecoration(){
		if (wantedDecoration > -1){
			GameObject obj;
			if (customizationGO == null && spawnedDecoration == null){
				obj = spawnedDecoration = Instantiate(Resources.Load("Decorations/Decoration" + wantedDecoration.ToString()), decorationPosition.position, decorationPosition.rotation, decorationPosition) as GameObject;
			}
			else if (customizationGO != null && customizationGO.decoration == null){
				obj = Instantiate(Resources.Load("Decorations/Decoration" + wantedDecoration.ToString()), decorationPosition.position, decorationPosition.rotation, decorationPosition) as GameObject;
				if (customizationGO != null){
					customizationGO.SetSavedDecoration(obj);
				}
			}
		}
	}
}

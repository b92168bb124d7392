/*
 * Drives the charger plug that the player drags. The wire is a spline whose first node follows the
 * plug sprite, and its mesh is rebuilt on every Update and drag step. Releasing the plug over the
 * object that ColliderContainer.Contains returns for "BusChargeSocket", while the battery is below
 * 1, snaps it just under that socket and reports it plugged. Otherwise the plug tweens home.
 * ForceUnplug is ChargerController's way out. CompleteUnplug closes the hatch and re-enables the
 * pump.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DraggablePlug : MultiTouchDragableObject
{
	public Transform wireRoot;
	public Transform plugSprite;
	public Transform wireTransform;
	public Spline spline;
	public SplineExtrude splineExtrude;
	public ChargerController chargerController;
	public BusMaintenance busMaintenance;
	public SpriteRenderer plugSpriteRenderer;
	public Sprite plugOffSprite;
	public Sprite plugInSprite;

	Vector3 _startPosition;
	ColliderContainer _cc;
	bool _updateCord;
	bool _updatePlug;
	GameObject _chargeSocketGO;

	void OnDisable()
	{
		// Passing true also stops tweens on child objects.
		iTween.Stop(gameObject, true);
	}

	void Start()
	{
		// Recorded once as the home position that every unplug tweens back to.
		_startPosition = transform.position;
		_cc = GetComponent<ColliderContainer>();
	}

	public override void OnTouchDown()
	{
		base.OnTouchDown();

		if (busMaintenance.ChargerIsPlugged)
		{
			chargerController.Plug(false);
			plugSpriteRenderer.sprite = plugOffSprite;
			SoundManager.Instance.PlaySound("SFXAudio/pop");
		}
		else
		{
			busMaintenance.OpenHatch(true);
		}
	}

	public override void OnTouchUp()
	{
		base.OnTouchUp();
		
		_updateCord = true;
		_chargeSocketGO = _cc.Contains("BusChargeSocket");
		if (_chargeSocketGO != null && busMaintenance.electricityLevel < 1F)
		{
			chargerController.Plug(true);
			plugSpriteRenderer.sprite = plugInSprite;

			iTween.MoveTo(gameObject, _chargeSocketGO.transform.position + Vector3.down * 0.33F, 0.04F);
			// The oncomplete hook calls CompletePlug on this object by name.
			iTween.RotateTo(plugSprite.gameObject, iTween.Hash("rotation", Vector3.zero, "islocal", true, "time", 0.05F, "oncomplete", "CompletePlug", "oncompletetarget", gameObject));
		}
		else
		{
			iTween.MoveTo(gameObject, _startPosition, 0.4F);
			iTween.RotateTo(plugSprite.gameObject, iTween.Hash("rotation", Vector3.zero, "time", 0.5F, "oncomplete", "CompleteUnplug", "oncompletetarget", gameObject));
		}
	}

	public void ForceUnplug()
	{
		chargerController.pumpRef.enabled = false;
		busMaintenance.ChargerIsPlugged = false;
		SoundManager.Instance.PlaySound("SFXAudio/pop");
		plugSpriteRenderer.sprite = plugOffSprite;
		// Flipping the sprite to 180° first makes the 0.15 s rotation back to zero visible.
		plugSprite.localEulerAngles = new Vector3(0F, 0F , 180F);
		_updateCord = true;
		iTween.MoveTo(gameObject, _startPosition, 0.15F);
		iTween.RotateTo(plugSprite.gameObject, iTween.Hash("rotation", Vector3.zero, "time", 0.15F, "oncomplete", "CompleteUnplug", "oncompletetarget", gameObject));
	}

	public void CompleteUnplug()
	{
		busMaintenance.OpenHatch(false);
		plugSprite.localEulerAngles = Vector3.zero;
		_updateCord = false;

		chargerController.pumpRef.enabled = true;
	}

	public void CompletePlug()
	{
		_updateCord = false;
	}

	public void UpdatePlugPosition(bool p_enable)
	{
		_updatePlug = p_enable;
		_updateCord = p_enable;
	}

	protected override void OnDrag()
	{
		base.OnDrag();

		// Rotating by angle − 90 turns the sprite's local up axis toward wireRoot. With wireRoot
		// straight to the right, the angle is 0 and the rotation is −90.
		float angle = Mathf.Atan2(transform.InverseTransformPoint(wireRoot.position).y, transform.InverseTransformPoint(wireRoot.position).x) * Mathf.Rad2Deg;
		plugSprite.localRotation = Quaternion.Euler(0F, 0F, angle - 90F);

		// The node is set in wireTransform's local space, so the spline follows the plug wherever
		// it moves.
		spline.nodes[0].SetPosition(wireTransform.InverseTransformPoint(plugSprite.position));
		splineExtrude.GenerateMesh();

		if (_updatePlug)
		{

			transform.position = _chargeSocketGO.transform.position + Vector3.down * 0.33F;
		}
	}

	public override void Update()
	{
		base.Update();
		
		// Needs _chargeSocketGO to be non-null, and only OnTouchUp assigns it.
		if (_updatePlug&& !inDrag)
		{
			transform.position = _chargeSocketGO.transform.position + Vector3.down * 0.33F;
		}

		spline.nodes[0].SetPosition(wireTransform.InverseTransformPoint(plugSprite.position));
		splineExtrude.GenerateMesh();
	}
}

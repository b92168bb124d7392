using UnityEngine;
using Spine.Unity.Modules;

/// <summary>
/// Derives sorting order from world y, so lower objects draw in front.
/// </summary>
public class AvatarZOrderSorter : MonoBehaviour
{
	#region Variables
	//sorting order ignores z and is based on the y position only.
	//between pre school and toddler room, we will use this to create the illusion that human is walking "in front" of table
	public float orderOffset = 0f;

	public Transform offsetTransform;
	public bool orderOnUpdate = false;
	public SkeletonRenderSeparator separator;
	public Renderer bodyMeshRenderer;
	public Renderer forearmRMeshRenderer;
	public int forearmSortingOffset;
	public int currentSortingOrder;
	#endregion

	#region API
	void Awake() {
		fullBodyRenderer = GetComponent<MeshRenderer>();
	}

	void Start()
	{
		UpdateOrder();
	}

	void Update() {
		if(orderOnUpdate == true) {
			UpdateOrder();
		}
	}

	// Bring up body parts
	public void EnableSeperator() {
		if(!separator.enabled) {
			separator.enabled = true;
		}
	}

	// Squash body parts
	public void DisableSeperator() {
		if(separator.enabled) {
			separator.enabled = false;
		}
	}


	public void UpdateOrder() {
		int y;
		if(separator.isActiveAndEnabled) {
			// Each world unit of y is 100 orders. For example, y = 2.5 gives 1000 - 250 = 750.
			y = 1000 - Mathf.RoundToInt(transform.position.y * 100f);
			bodyMeshRenderer.sortingOrder = y;
			// The right forearm keeps a fixed distance from the body so it stays above or below it
			// at any height.
			forearmRMeshRenderer.sortingOrder = y + forearmSortingOffset;
			currentSortingOrder = y;
		}
		else {
			float offY = transform.position.y;
			if(offsetTransform != null) {
				// A separate transform can set the depth point, for example the feet instead of
				// the pivot.
				offY = offsetTransform.position.y;
			}
			offY += orderOffset;
			y = 1000 - Mathf.RoundToInt(offY * 100f);
			fullBodyRenderer.sortingOrder = y;
			currentSortingOrder = y;
		}
	}
	/// <summary>
	/// Set in Awake, so it is ready before the first UpdateOrder call in Start.
	/// </summary>
	private Renderer fullBodyRenderer;
	#endregion
}

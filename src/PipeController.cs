/*
 * Drives a draggable water hose that washes dirt off the bus. Touching starts the sound, the
 * splash particles and a shader mask fade-in on the jet. Releasing fades the jet out and tweens
 * the hose back to its start position after a short delay. While dragged, LateUpdate pins the hose
 * to a fixed height with x in -5.5..5.5. FixedUpdate casts a ray along trajectory, moves the
 * splash to the hit point, raises vertex alpha of dirt-mesh vertices near it, and passes the mean
 * alpha over all vertices to busMaintenance.Clean.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PipeController : MultiTouchDragableObject
{
	/// <summary>
	/// Compared with a squared distance, so the reach is its square root: 0.5 reaches about 0.71.
	/// </summary>
	public float radius = 0.5f;
	/// <summary>
	/// Alpha added per physics step to a vertex at the hit centre, falling linearly with squared
	/// distance to 0 at the reach.
	/// </summary>
	public float strength = 0.1f;

	public Transform trajectory;
	public Transform jet;
	public Transform splash;
	public Transform waterJet;
	public ParticleSystem waterSplashParticles;

	public BusMaintenance busMaintenance;
	public DraggablePlug draggablePlug;

	private Mesh _mesh;
	private Camera _cam;
	private Vector3[] _vertices;
	private MeshFilter _meshFilter;
	private Color[] _colors;
	private Color _paintColor;

	private GameObject _hitObj;
	private Vector3 _hitWorldPos;
	private Vector3 _hitPos;

	private Vector3 _origin;

	private Vector3 _currentPipePos;

	private Vector3 _currentVertPos;

	private float _timer;

	private Spline _spline;

	public float ellipseHeight = 1.75f;

	private MeshRenderer waterJetMeshRenderer;
	private AudioSource audioSource;

	private void Start()
	{
		// Start position that OnTouchUp tweens the hose back to.
		_origin = transform.position;
		_cam = Camera.main.GetComponentInParent<Camera>();
		_paintColor = new Color(0f, 0f, 0f, strength);
		_spline = GetComponentInChildren<Spline>();

		audioSource = GetComponent<AudioSource>();
	}

	public override void OnTouchDown()
	{
		// The jet renderer is fetched on the first touch and reused by the fade coroutines.
		if( waterJetMeshRenderer == null)
        {
			waterJetMeshRenderer = waterJet.GetComponentInChildren<MeshRenderer>();
		}

		inDrag = true;
		audioSource.Play();
		// Stops a fade-out and the return tween still running from the last release.
		StopAllCoroutines();
		iTween.Stop(gameObject);
		StartCoroutine(WaterJet(true,0.35f));
	}

	public override void OnTouchUp()
	{
		inDrag = false;
		// Stops a fade-in still running, so only the fade-out writes the mask.
		StopAllCoroutines();
		
		StartCoroutine(WaterJet(false,0.25f));
		iTween.MoveTo(this.gameObject, 
			iTween.Hash("position",_origin,
			"time",0.5f,
			"delay",0.25f));
	}

	IEnumerator WaterJet(bool p_enable, float p_duration)
    {
		// The mask runs from -1 to 0 when enabling and from 0 to 1 when disabling, taking
		// p_duration for the full step.
		float l_maskValue = p_enable ? -1f : 0f;

        if(p_enable)
        {
			waterSplashParticles.Play();
		}
        else
        {
			audioSource.Stop();
			waterSplashParticles.Stop();
		}

		while (l_maskValue < (p_enable ? -0f : 1f))
        {
			l_maskValue += (Time.deltaTime / p_duration);

			waterJetMeshRenderer.material.SetFloat("_Mask", l_maskValue);

			yield return Yielders.EndOfFrame;
        }

		// The loop overshoots by up to one frame's step, so the exact end value is set.
		l_maskValue = p_enable ? 0f : 1f;

		waterJetMeshRenderer.material.SetFloat("_Mask", l_maskValue);
	}

    public override void LateUpdate()
	{
		base.LateUpdate();

		if (inDrag)
		{
			// Height fixed at -2.7, x clamped to -5.5..5.5; the clamp is applied after the base
			// drag update.
			_currentPipePos.Set(transform.position.x, -2.7f, transform.position.z);

			if(transform.position.x > 5.5f)
            {
				_currentPipePos.Set(5.5f, -2.7f, transform.position.z);
			}
            else if(transform.position.x < -5.5f)
            {
				_currentPipePos.Set(-5.5f, -2.7f, transform.position.z);
			}

			transform.position = _currentPipePos;
		}
	}

	//called a lot of time per seconds
	private void FixedUpdate()
	{
		if (inDrag)
		{
			var l_dirtFilterArray = busMaintenance.dirtMeshFilters;

			var ray = new Ray(trajectory.position, trajectory.forward);
			RaycastHit hit;

			if (Physics.Raycast(ray, out hit, float.MaxValue) == true)
			{
				_hitObj = hit.collider.gameObject;
				_hitWorldPos = hit.point;
				splash.position = _hitWorldPos;

				var l_totalOpacity = 0f;
				var l_vertexCount = 0;

				foreach (var l_filter in l_dirtFilterArray)
                {
					_hitPos = l_filter.transform.InverseTransformPoint(_hitWorldPos);

					_mesh = l_filter.mesh;
					// Vertices and colors are read as arrays and written back to the mesh after
					// the loop.
					_vertices = _mesh.vertices;
					_colors = _mesh.colors;

					l_vertexCount += _vertices.Length;

					for (var i = 0; i < _vertices.Length; i++)
					{
						var l_currentVertFade = _vertices[i].y - _hitPos.y;

						// Pulls each vertex's vertical offset from the hit to (1 - ellipseHeight)
						// times itself, -0.75 with 1.75. A vertex 0.4 straight above the hit
						// counts as 0.3 away: squared 0.09, proxy 1 - 0.09 / 0.5 = 0.82, alpha up
						// by 0.082.
						_currentVertPos.Set(_vertices[i].x, _vertices[i].y - (l_currentVertFade) * ellipseHeight, _vertices[i].z);

						var l_dist = (_currentVertPos - _hitPos).sqrMagnitude;

						var l_proxy = Mathf.Max(1f - (l_dist / radius), 0f);

						if (l_proxy > 0f)
						{
							_colors[i].a = Mathf.Clamp01(_colors[i].a + ((strength * l_proxy)));

							// Alpha above 0.75 snaps to 1.
							if (_colors[i].a > 0.75f)
								_colors[i].a = 1f;
						}

						l_totalOpacity += _colors[i].a;
					}

					_mesh.colors = _colors;
				}

				// Mean alpha across the vertices of every dirt mesh.
				busMaintenance.Clean(l_totalOpacity / l_vertexCount);
			}
		}
	}

	/// <summary>
	/// Editor menu action that rebuilds the child spline as two nodes, from its origin to the
	/// splash's local position.
	/// </summary>
	[ContextMenu("BuildWaterJet")]
	public void BuildWaterJet()
	{
		_spline = GetComponentInChildren<Spline>();
		_spline.NodeCountChanged.RemoveAllListeners();
		_spline.CurveChanged.RemoveAllListeners();
		_spline.Reset();
		_spline.nodes.Add(new SplineNode(Vector3.zero, Vector3.forward));
		_spline.nodes.Add(new SplineNode(Vector3.zero, Vector3.forward));
		_spline.nodes[1].SetPosition(splash.localPosition);
		_spline.nodes[1].SetDirection(splash.localPosition + Vector3.forward);
	}

	public void OnDrawGizmos()
	{
		if (jet != null)
		{
			Gizmos.color = Color.cyan;
			Gizmos.DrawLine(trajectory.position, trajectory.position + trajectory.forward * 100);
			Gizmos.DrawSphere(_hitWorldPos, 0.3f);
			Gizmos.color = Color.red;
			Gizmos.DrawSphere(splash.position, 0.25f);
		}
	}
}

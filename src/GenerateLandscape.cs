/*
 * Builds a side-scrolling road procedurally from a spline. GenerateSpline either copies a given
 * node list or lays out nodeNumber nodes spaced evenly over length, mostly flat with random bumps.
 * GenerateGeometry then derives everything from that spline in turn: the terrain polygon collider,
 * the road, ground and fence meshes, an optional rainy stretch, and the props. The props are
 * trees, grass, clouds, ground and sky events, bus stops with kids, and the final stop, crosswalk
 * and school. GenerateSpline must run before GenerateGeometry, and Clear empties the previous
 * result first.
 */
using System.Collections.Generic;
using UnityEngine;

public class GenerateLandscape : MonoBehaviour
{
	public bool generateOnStart = false;
	[Header("Landscape Editor")]
	[Space(10)]
	public float length = 100;
	public int nodeNumber = 10;
	public float nodeTangeantWeight = 5;
	public float yMin;
	public float yMax = 2;
	public float roadWidth = 2;
	public float fenceHeight = 2;

	[Range(0, 100)]
	public int chanceOfRain = 50;

	public int colliderResolution = 100;

	public int treeDensity = 10;
	public int grassDensity = 10;
	public int cloudsDensity = 10;
	public int bumpDensity = -1;
	public int busStopNumber = 10;
	
	public Spline spline;

	public SplineExtrude roadExtrusion;
	public SplineExtrude groundExtrusion;
	public SplineExtrude fenceExtrusion;
	
	public PolygonCollider2D terrainCollider;

	public RainController rainController;

	public Transform propsParent;
	public Transform rainSplashesParent;
	
	public Transform[] groundEventPrefabs;
	public Transform[] skyEventPrefabs;
	public Transform[] treePrefabs;
	public Transform[] grassPrefabs;
	public Transform[] cloudsPrefabs;
	public Transform busStopPrefab;
	public Transform busStopKidsPrefab;
	public Transform crossWalkPrefab;
	public Transform schoolPrefab;

	public Transform rainSplashPrefab;
	
	void Start()
	{
		// The global rain alpha starts at zero so shaders draw no rain until RainController fades
		// it in.
		Shader.SetGlobalFloat("_RainGlobalAlpha", 0);

		if (generateOnStart)
		{
			Clear();
			GenerateSpline();
			GenerateGeometry();
		}
	}

	public void Clear()
	{
		spline.NodeCountChanged.RemoveAllListeners();
		spline.CurveChanged.RemoveAllListeners();
		spline.Reset();
		roadExtrusion.ShapeVertices.Clear();
		roadExtrusion.mf.sharedMesh = new Mesh();
		groundExtrusion.ShapeVertices.Clear();
		groundExtrusion.mf.sharedMesh = new Mesh();
		terrainCollider.SetPath(0, new Vector2[0]);
		
		// Destroy is deferred to the end of the frame, so childCount stays the same while this
		// loop runs.
		for (int i = 0; i < propsParent.childCount; ++i)
		{
			foreach (Transform t in propsParent)
			{
				Destroy(t.gameObject);
			}
			foreach (Transform t in rainSplashesParent)
			{
				Destroy(t.gameObject);
			}
		}
		
		
	}

	Vector3 _tempVec;
	float _activeLength;
	public void GenerateSpline(List<SplineNode> p_nodes = null)
	{
		spline.Reset();

		if (p_nodes != null)
		{
			for (int i = 0; i < p_nodes.Count; i++)
			{
				spline.AddNode(new SplineNode(p_nodes[i].position, p_nodes[i].direction));
			}
		}
		else
		{
			for (int i = 0; i < nodeNumber; i++)
			{
				spline.AddNode(new SplineNode(Vector3.zero, Vector3.left));
			}
			float yPos;
			int bumpSegment = 0; // how much plains between bumps
			// Number of flat nodes needed before a bump, e.g. 10 nodes with bumpDensity 1 gives 5;
			// with bumpDensity 0 or less it is nodeNumber, which bumpSegment can never exceed, so
			// the road stays flat.
			int segmentCount = bumpDensity > 0 ? nodeNumber / (bumpDensity + 1) : nodeNumber;
			for (int i = 0; i < nodeNumber; i++)
			{
				yPos = 0;
				// Node 0, node 1 and the last three nodes are never raised. With 10 nodes and
				// segmentCount 5, bumpSegment reaches 6 after node 5, so node 6 gets the bump.
				if (bumpSegment > segmentCount && i > 1 && i < nodeNumber - 3)
				{
					yPos = Random.Range(yMin, yMax);
					bumpSegment -= segmentCount;
					bumpSegment = 0;
				}
				else
				{
					bumpSegment++;
				}
				
				// Nodes are spaced evenly on x, e.g. length 100 over 10 nodes puts one every 11.11
				// units, with the last node at 100.
				_tempVec = new Vector3(length / (nodeNumber - 1) * i, yPos, 0);
				spline.nodes[i].SetPosition(_tempVec);
				
				// The direction point sits nodeTangeantWeight units to the right of the node,
				// giving a horizontal tangent at every node.
				_tempVec += Vector3.right * nodeTangeantWeight;
				spline.nodes[i].SetDirection(_tempVec);
			}
		}

		// Removes one and a half average segments from the end, e.g. 100 - 11.11 * 1.5 = 83.3, so
		// that trees stay away from the end of the road.
		_activeLength = spline.Length - spline.Length / (spline.nodes.Count - 1) * 1.5f;
	}

	public void GenerateGeometry()
	{
		GenerateCollider();
		
		GenerateRoad();
		GenerateGround();
		GenerateFence();
		
		GenerateRain();
		
		GenerateProps();
	}

	void GenerateCollider()
	{
		terrainCollider.pathCount = 1;
		// Room for colliderResolution points along the road plus two bottom corners at y = -50
		// that close the polygon. With 100, indices 0 to 98 are sampled at Length/99 steps, 99 is
		// the last node, and 100 and 101 are the corners.
		Vector2[] path = new Vector2[colliderResolution + 2];
		for (int i = 0; i < colliderResolution - 1; i++)
		{
			_tempVec = spline.GetLocationAlongSplineAtDistance(spline.Length / (colliderResolution - 1) * i);
			path[i] = new Vector2(_tempVec.x, _tempVec.y);
		}
		_tempVec = spline.nodes[spline.nodes.Count - 1].position;
		path[colliderResolution - 1] = new Vector2(_tempVec.x, _tempVec.y);
		path[colliderResolution] = new Vector2(transform.position.x + length, -50);
		path[colliderResolution + 1] = new Vector2(transform.position.x, -50);
		terrainCollider.SetPath(0, path);
	}

	void GenerateRoad()
	{
		roadExtrusion.TextureScale = length;
		roadExtrusion.ShapeVertices.Clear();
		for (int i = 0; i < 2; i++)
		{
			// Two vertices half a road width above and below the spline, with opposite normals and
			// u coordinates 0 and 1.
			roadExtrusion.ShapeVertices.Add(new SplineExtrude.Vertex(new Vector2( 0, (i - 0.5f) * roadWidth), new Vector2(0, (i - 0.5f) * 2), i));
		}
		roadExtrusion.GenerateMesh();
	}

	void GenerateGround()
	{
		groundExtrusion.ShapeVertices.Clear();
		for (int i = 0; i < 2; i++)
		{
			// The ground strip runs from the spline down 50 units, the same depth as the
			// collider's bottom corners.
			groundExtrusion.ShapeVertices.Add(new SplineExtrude.Vertex(new Vector2( 0, -i * 50), new Vector2(0, (i - 0.5f) * 2), i ));
		}
		groundExtrusion.GenerateMesh();
	}

	void GenerateFence()
	{
		fenceExtrusion.TextureScale = length;
		fenceExtrusion.ShapeVertices.Clear();
		for (int i = 0; i < 2; i++)
		{
			// The fence starts 0.45 above the spline and rises fenceHeight.
			fenceExtrusion.ShapeVertices.Add(new SplineExtrude.Vertex(new Vector2( 0, 0.45f + i * fenceHeight), new Vector2(0, (i - 0.5f) * 2), i));
		}
		fenceExtrusion.GenerateMesh();
	}

	void GenerateRain()
	{
		// The integer range is 0 to 99, so chanceOfRain 50 rains half the time, 100 always and 0
		// never.
		bool isRaining = Random.Range(0, 100) < chanceOfRain;
		if (isRaining)
		{
			var density = (int) (spline.Length / 5);
			for (int i = 0; i < density; i++)
			{
				Transform splash = Instantiate(rainSplashPrefab, rainSplashesParent);
				// One splash every 5 units along the road, 3.5 units below it.
				splash.position = spline.GetLocationAlongSplineAtDistance(5 * i) + Vector3.down * 3.5f;
			}
			
			// The integer upper bounds are exclusive. With 10 nodes, start is node 2 to 4 and end
			// is from start+1 to node 7. The trigger offsets sit 32 units above those nodes.
			var start = Random.Range(2, (int) (spline.nodes.Count * 0.5f));
			rainController.startCollider.offset = new Vector2(spline.nodes[start].position.x, spline.nodes[start].position.y + 32);
			var end = Random.Range(start + 1, spline.nodes.Count - 2);
			rainController.endCollider.offset = new Vector2(spline.nodes[end].position.x, spline.nodes[end].position.y + 32);
			rainController.Init();
		}
		rainController.gameObject.SetActive(isRaining);

	}
	
	void GenerateProps()
	{
		// TREES
		if (treeDensity > 0)
		{
			var radius = _activeLength / treeDensity;
			for (int i = 0; i < treeDensity; i++)
			{
				Transform t = Instantiate(treePrefabs[Random.Range(0, treePrefabs.Length)], propsParent);
				// Trees get equal slots of _activeLength/treeDensity, each jittered by up to a
				// quarter slot: with 83.3 and 10 trees, the first lands at 4.17 ± 2.08.
				t.position = spline.GetLocationAlongSplineAtDistance(Mathf.Min((i + 0.5f) * radius + Random.Range(-0.25f * radius, 0.25f * radius), _activeLength));
				t.localScale *= Random.Range(1f, 1.5f);
			}
		}

		// GRASS
		if (grassDensity > 0)
		{
			var radius = spline.Length / grassDensity;
			for (int i = 0; i < grassDensity; i++)
			{
				Transform t = Instantiate(grassPrefabs[Random.Range(0, grassPrefabs.Length)], propsParent);
				// Grass spreads over the full length with up to half a slot of jitter and is
				// lowered 2 to 6 units below the road.
				t.position = spline.GetLocationAlongSplineAtDistance(Mathf.Min((i + 0.5f) * radius + Random.Range(-0.5f * radius, 0.5f * radius), spline.Length)) + Vector3.down * Random.Range(2f,6);
				t.localScale *= Random.Range(0.7f, 1f);
			}
		}

				// CLOUDS
		if (cloudsDensity > 0)
		{
			var radius = spline.Length / cloudsDensity;
			for (int i = 0; i < cloudsDensity; i++)
			{
				Transform t = Instantiate(cloudsPrefabs[Random.Range(0, cloudsPrefabs.Length)], propsParent);
				t.position = spline.GetLocationAlongSplineAtDistance(Mathf.Min((i + 0.5f) * radius + Random.Range(-0.5f * radius, 0.5f * radius), spline.Length)) + Vector3.up * Random.Range(11f,23f);
				t.localScale *= Random.Range(1.5f, 2.5f);
			}
		}

		if (spline.nodes.Count > 0)
		{
			var radius = spline.Length / (spline.nodes.Count );
			// One ground event per node from node 2 to the third-to-last. Positions are clamped to
			// two slots short of the end.
			for (int i = 2; i < spline.nodes.Count - 2; i++)
			{
				Transform t = Instantiate(groundEventPrefabs[Random.Range(0, groundEventPrefabs.Length)], propsParent);
				t.position = spline.GetLocationAlongSplineAtDistance(Mathf.Min((i + 0.5f) * radius + Random.Range(-0.5f * radius, 0.5f * radius), spline.Length - 2 * radius));
			}
		}
	    
		if (spline.nodes.Count > 0)
		{
			var radius = spline.Length / (spline.nodes.Count );
			for (int i = 2; i < spline.nodes.Count - 2; i++)
			{
				Transform t = Instantiate(skyEventPrefabs[Random.Range(0, skyEventPrefabs.Length)], propsParent);
				t.position = spline.GetLocationAlongSplineAtDistance(Mathf.Min((i + 0.5f) * radius + Random.Range(-0.5f * radius, 0.5f * radius), spline.Length - 2 * radius)) +  Vector3.up * Random.Range(15f,20f);
			}
			
			
		}


		if (busStopNumber > 0)
		{
			// Integer spacing between stops: 10 nodes and busStopNumber 3 give 9/3 = 3, so stops
			// with kids go at nodes 3 and 6. When busStopNumber exceeds the segment count the
			// spacing becomes 1, giving a stop at every interior node.
			var radius = Mathf.Max(1, (spline.nodes.Count - 1) / busStopNumber);
			for (int i = 1; i < spline.nodes.Count - 1; i++)
			{
				if (i % radius == 0)
				{
					Transform t = Instantiate(busStopKidsPrefab, propsParent);
					t.position = spline.nodes[i].position;
				}
			}
		}
		// The last stop, crosswalk and school share the second-to-last node, so at least two nodes
		// are needed; the stop is shifted 1.2 units left.
		Instantiate(busStopPrefab, spline.nodes[spline.nodes.Count - 2].position  + Vector3.left * 1.2f, Quaternion.identity, propsParent);
		Instantiate(crossWalkPrefab, spline.nodes[spline.nodes.Count - 2].position, Quaternion.identity, propsParent);
		Instantiate(schoolPrefab, spline.nodes[spline.nodes.Count - 2].position, Quaternion.identity, propsParent);
	}
}

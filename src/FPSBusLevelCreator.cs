/*
 * Builds a level from a list of street cells. Each cell picks a tile prefab by type, choosing at
 * random among variants for straight and end tiles. It is placed at its 1-based grid position,
 * gets its path, weather and turn data, and is stored in gridTiles. Cells left empty are then
 * filled with random scenery, and the bus is placed off the first cell. Last, the intersection
 * signs are set up: the end tile fixes the goal sprite, which goes on the good turn's sign, while
 * the other sign gets a random leftover goal sprite.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class FPSBusLevelCreator : MonoBehaviour
{
    public List<GameObject> pathOneTiles = new List<GameObject>();
    public List<GameObject> pathTwoTiles = new List<GameObject>();
    public Vector3 topLeftCorner = new Vector3(-50, 50, 0);

    public int goodPathTileCount;
    /// <summary>
    /// Counted during generation, one per crossing tile; the game manager compares successes
    /// against it.
    /// </summary>
    public int nbOfEvents;
    public int gridHeight;
    public int gridWidth;
    public float offSetX;
    public float offSetZ;
    /// <summary>
    /// Goal sprites are taken by index: school end uses 0, house end 1 and library end 2. The
    /// chosen sprite is removed so that only decoys remain for the wrong-turn signs.
    /// </summary>
    public List<Sprite> currentGoalSprite;
    public Image progressBarImage;
    /// <summary>
    /// Indexed [x-1, y-1] from a cell's 1-based position.
    /// </summary>
    public GameObject[,] gridTiles;

    [Header("Tiles Prefabs")]
    public GameObject leftCurvePrefab;
    public GameObject rightCurvePrefab;
    public GameObject intersectionPrefab;
    public GameObject invertedIntersectionPrefab;
    public GameObject straightTileCrossingPrefab;
    public GameObject intersectionT;

    public List<GameObject> straightTilePrefab;
    public List<GameObject> schoolEndTiles;
    public List<GameObject> houseEndTiles;
    public List<GameObject> libraryEndTiles;
    public List<GameObject> emptyTiles;

    public FPSBusController bus;

    public List<BusStreetTiles> streetTiles;
    private List<FPSBusTile> allTiles = new List<FPSBusTile>();
    private float randomNb;
    private Sprite goodSignSprite;

    private void Start()
    {
        // The grid must exist before GenerateGrid writes into it. A cell position beyond gridWidth
        // or gridHeight throws.
        gridTiles = new GameObject[gridWidth, gridHeight];
        GenerateGrid();
    }

    void GenerateGrid()
    {

        foreach (BusStreetTiles cell in streetTiles)
        {
            GameObject currentTile = null;
            switch (cell.type)
            {
                case BusStreetTileType.StraightTile:
                    // Random.value lies in 0..1, and the 0.33 and 0.66 cuts give each of the three
                    // variants about a third.
                    randomNb = Random.value;
                    if (randomNb <= 0.33f)
                    {
                        currentTile = Instantiate(straightTilePrefab[0]);
                    }
                    else if (randomNb > 0.33f && randomNb <= 0.66f)
                    {
                        currentTile = Instantiate(straightTilePrefab[1]);
                    }
                    else
                    {
                        currentTile = Instantiate(straightTilePrefab[2]);
                    }
                    break;
                case BusStreetTileType.StraightTileCrossing:
                    // Each crossing tile is one event.
                    nbOfEvents++;
                    currentTile = Instantiate(straightTileCrossingPrefab);
                    break;
                case BusStreetTileType.IntersectionTile:
                    currentTile = Instantiate(intersectionPrefab);
                    break;
                case BusStreetTileType.InvertedIntersectionTile:
                    currentTile = Instantiate(invertedIntersectionPrefab);
                    break;
                case BusStreetTileType.LeftCurveTile:
                    currentTile = Instantiate(leftCurvePrefab);
                    break;
                case BusStreetTileType.RightCurveTile:
                    currentTile = Instantiate(rightCurvePrefab);
                    break;
                case BusStreetTileType.IntersectionT:
                    currentTile = Instantiate(intersectionT);
                    break;
                case BusStreetTileType.SchoolEndTile:
                    randomNb = Random.value;
                    if (randomNb <= 0.33f)
                    {
                        currentTile = Instantiate(schoolEndTiles[0]);
                    }
                    else if (randomNb > 0.33f && randomNb <= 0.66f)
                    {
                        currentTile = Instantiate(schoolEndTiles[1]);
                    }
                    else
                    {
                        currentTile = Instantiate(schoolEndTiles[2]);
                    }
                    // Worked example: with sprites [S, H, L], a school end takes S and leaves [H,
                    // L].
                    progressBarImage.sprite = currentGoalSprite[0];
                    goodSignSprite = currentGoalSprite[0];
                    currentGoalSprite.RemoveAt(0);
                    break;
                case BusStreetTileType.HouseEndTile:
                    randomNb = Random.value;
                    if (randomNb <= 0.33f)
                    {
                        currentTile = Instantiate(houseEndTiles[0]);
                    }
                    else if (randomNb > 0.33f && randomNb <= 0.66f)
                    {
                        currentTile = Instantiate(houseEndTiles[1]);
                    }
                    else
                    {
                        currentTile = Instantiate(houseEndTiles[2]);
                    }
                    progressBarImage.sprite = currentGoalSprite[1];
                    goodSignSprite = currentGoalSprite[1];
                    // The fixed index relies on the list still holding its full order when the end
                    // tile is reached.
                    currentGoalSprite.RemoveAt(1);
                    break;
                case BusStreetTileType.LibraryEndTile:
                    randomNb = Random.value;
                    if (randomNb <= 0.33f)
                    {
                        currentTile = Instantiate(libraryEndTiles[0]);
                    }
                    else if (randomNb > 0.33f && randomNb <= 0.66f)
                    {
                        currentTile = Instantiate(libraryEndTiles[1]);
                    }
                    else
                    {
                        currentTile = Instantiate(libraryEndTiles[2]);
                    }
                    progressBarImage.sprite = currentGoalSprite[2];
                    goodSignSprite = currentGoalSprite[2];
                    currentGoalSprite.RemoveAt(2);
                    break;
            }

            // The path is only set on a tile whose root carries an FPSBusTile.
            if (currentTile.GetComponent<FPSBusTile>())
            {
                currentTile.GetComponent<FPSBusTile>().tilePath = cell.path;
            }

            // Only intersections get turn offsets and join allTiles for sign setup.
            if (currentTile.GetComponent<FPSBusTile>() && currentTile.GetComponent<FPSBusTile>().isIntersection)
            {
                FPSBusTile tile = currentTile.GetComponent<FPSBusTile>();
                tile.leftTurnAddTiles = cell.leftTurnAddTiles;
                tile.rightTurnAddTiles = cell.rightTurnAddTiles;
                allTiles.Add(tile);
            }

            // With topLeftCorner.x at -50 and offSetX at 100, a cell at x 2 lands at 150. Rows
            // move toward negative z as y grows.
            currentTile.transform.position = new Vector3(topLeftCorner.x + cell.position.x * offSetX, 0, topLeftCorner.z - cell.position.y * offSetZ);
            // The cell's rotation is cast to whole degrees about the Y axis.
            currentTile.transform.eulerAngles = new Vector3(0, (int)cell.rotation, 0);
            int x = (int)cell.position.x - 1;
            int y = (int)cell.position.y - 1;
            gridTiles[x, y] = currentTile;
            if (currentTile.GetComponent<FPSBusTile>())
            {
                currentTile.GetComponent<FPSBusTile>().tileWeather = cell.weather;
            }
            else
            {
                // Tiles without a root FPSBusTile pass the weather to every child tile instead.
                FPSBusTile[] tileArray = currentTile.GetComponentsInChildren<FPSBusTile>();
                for (int i = 0; i < tileArray.Length; i++)
                {
                    tileArray[i].tileWeather = cell.weather;
                }
            }
            currentTile.transform.SetParent(gameObject.transform);
        }

        // Fills every cell no street cell claimed. Placement uses x+1 and y+1 to match the 1-based
        // formula above.
        for (int x = 0; x < gridWidth; x++)
        {
            for (int y = 0; y < gridHeight; y++)
            {
                if (gridTiles[x, y] == null)
                {
                    GameObject currentEmptyTile = null;
                    randomNb = Random.value;
                    // The three scenery variants come up about 50%, 48% and 2% of the time.
                    if (randomNb > 0 && randomNb < 0.5f)
                    {
                        currentEmptyTile = Instantiate(emptyTiles[0]);
                    }
                    else if (randomNb >= 0.5f && randomNb < 0.98f)
                    {
                        currentEmptyTile = Instantiate(emptyTiles[1]);
                    }
                    else
                    {
                        currentEmptyTile = Instantiate(emptyTiles[2]);
                    }
                    currentEmptyTile.transform.position = new Vector3(topLeftCorner.x + (x + 1) * offSetX, 0, topLeftCorner.z - (y + 1) * offSetZ);
                    currentEmptyTile.transform.SetParent(gameObject.transform);
                }
            }
        }

        bus.pathOneTiles = pathOneTiles.Count;
        bus.pathTwoTiles = pathTwoTiles.Count;
        // The bus goes to the first street cell's x, 0.5 up, and 50 units lower on z. streetTiles
        // must not be empty.
        bus.transform.position = new Vector3(gridTiles[(int)(streetTiles[0].position.x) - 1, (int)(streetTiles[0].position.y) - 1].transform.position.x, 0.5f,
            gridTiles[(int)(streetTiles[0].position.x) - 1, (int)(streetTiles[0].position.y) - 1].transform.position.z - 50);
        bus.currentPathTiles = goodPathTileCount;
        // Signs are set after the loop because goodSignSprite comes from the end tile, which may
        // follow the intersections in the list.
        SetIntersectionSigns();
    }

    private void SetIntersectionSigns()
    {
        for (int i = 0; i < allTiles.Count; i++)
        {
            // A zero left offset marks left as the good turn; the opposite sign gets a decoy.
            if (allTiles[i].leftTurnAddTiles == 0)
            {
                allTiles[i].ChangeSign(true, goodSignSprite);
                RandomizeWrongSign(allTiles[i].intersectionRightSign);
            }
            else
            {
                allTiles[i].ChangeSign(false, goodSignSprite);
                RandomizeWrongSign(allTiles[i].intersectionLeftSign);
            }
        }
    }

    private void RandomizeWrongSign(SpriteRenderer tileToEdit)
    {
        // Remove does nothing if the good sprite was already taken out by its end tile.
        // Random.Range excludes its upper bound, so the list needs at least one sprite, or the
        // indexing throws.
        currentGoalSprite.Remove(goodSignSprite);
        int randomIndex = Random.Range(0, currentGoalSprite.Count);
        tileToEdit.sprite = currentGoalSprite[randomIndex];
    }
}

/*
 * Draws a level creator's layout as scene-view gizmos: gridWidth+1 vertical and gridHeight+1
 * horizontal lines, then a sphere of radius 5 on each street cell. Sphere colour shows the path:
 * red for path one, blue for path two, magenta for all paths and white for none. Crossings are
 * drawn again in yellow.
 */
using UnityEngine;

public class FPSBusLevelGrid : MonoBehaviour
{
    public FPSBusLevelCreator levelCreatorRef;

    void OnDrawGizmos()
    {
        // The lines start at x 0 and are shifted half a cell in z, while the spheres use
        // topLeftCorner with the same formula as tile placement.
        for (int x = 0; x < levelCreatorRef.gridWidth + 1; x++)
        {
            Gizmos.DrawLine(new Vector3(x * levelCreatorRef.offSetX, 0, -levelCreatorRef.offSetZ * 0.5f), new Vector3(x * levelCreatorRef.offSetX, 0, -(levelCreatorRef.offSetZ * levelCreatorRef.gridHeight) - (levelCreatorRef.offSetZ * 0.5f)));
        }
        for (int y = 0; y < levelCreatorRef.gridHeight + 1; y++)
        {
            Gizmos.DrawLine(new Vector3(0, 0, -(y * levelCreatorRef.offSetZ) - (levelCreatorRef.offSetZ * 0.5f)), new Vector3(levelCreatorRef.offSetX * levelCreatorRef.gridWidth, 0, -(y * levelCreatorRef.offSetZ) - (levelCreatorRef.offSetZ * 0.5f)));
        }

        foreach (BusStreetTiles cell in levelCreatorRef.streetTiles)
        {
            if (cell.path == BusStreetTilePath.PathOne)
            {
                Gizmos.color = Color.red;
                Gizmos.DrawSphere(new Vector3(levelCreatorRef.topLeftCorner.x + cell.position.x * levelCreatorRef.offSetX, 0, levelCreatorRef.topLeftCorner.z - cell.position.y * levelCreatorRef.offSetZ), 5);
            }
            else if (cell.path == BusStreetTilePath.PathTwo)
            {
                Gizmos.color = Color.blue;
                Gizmos.DrawSphere(new Vector3(levelCreatorRef.topLeftCorner.x + cell.position.x * levelCreatorRef.offSetX, 0, levelCreatorRef.topLeftCorner.z - cell.position.y * levelCreatorRef.offSetZ), 5);
            }
            else if (cell.path == BusStreetTilePath.AllPaths)
            {
                Gizmos.color = Color.magenta;
                Gizmos.DrawSphere(new Vector3(levelCreatorRef.topLeftCorner.x + cell.position.x * levelCreatorRef.offSetX, 0, levelCreatorRef.topLeftCorner.z - cell.position.y * levelCreatorRef.offSetZ), 5);
            }
            else if (cell.path == BusStreetTilePath.NotPath)
            {
                Gizmos.color = Color.white;
                Gizmos.DrawSphere(new Vector3(levelCreatorRef.topLeftCorner.x + cell.position.x * levelCreatorRef.offSetX, 0, levelCreatorRef.topLeftCorner.z - cell.position.y * levelCreatorRef.offSetZ), 5);
            }
            // This is a separate check, so a crossing's yellow sphere is drawn after its path
            // sphere and covers it.
            if (cell.type == BusStreetTileType.StraightTileCrossing)
            {
                Gizmos.color = Color.yellow;
                Gizmos.DrawSphere(new Vector3(levelCreatorRef.topLeftCorner.x + cell.position.x * levelCreatorRef.offSetX, 0, levelCreatorRef.topLeftCorner.z - cell.position.y * levelCreatorRef.offSetZ), 5);
            }
        }
    }
}

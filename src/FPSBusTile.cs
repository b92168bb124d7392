/*
 * Holds per-tile data that the level creator fills in, such as path, weather and turn offsets.
 * ChangeSign puts the goal sprite on one intersection sign and marks that side as the good path.
 */
using System.Collections.Generic;
using UnityEngine;

public class FPSBusTile : MonoBehaviour
{
    public enum TileWeather
    {
        Sunny = 1,
        Snowy = 2,
        Stormy = 3
    };

    public BusStreetTileWeather tileWeather;
    public BusStreetTilePath tilePath;
    public List<GameObject> endTileChilds = new List<GameObject>();
    public BoxCollider weatherTrigger;
    public BusWaypoint tileFirstWaypoint;
    public BezierCurve curve;
    public BezierCurve rightSpline;
    public bool isRightPathGood;
    public bool isLeftPathGood;
    public bool isHalfTile;
    public bool isRightCurve;
    public bool isLeftCurve;
    public bool isStraightRoad;
    public bool isIntersection;
    public bool hasEvent;
    public int numberOfWaypoints;
    /// <summary>
    /// Copied from the street cell; zero makes the left turn the good one in the level creator's
    /// sign setup.
    /// </summary>
    public int leftTurnAddTiles;
    public int rightTurnAddTiles;
    public SpriteRenderer intersectionLeftSign;
    public SpriteRenderer intersectionRightSign;

    /// <summary>
    /// isLeft picks which sign shows the sprite and which good-path flag is set. This method only
    /// ever sets those flags to true.
    /// </summary>
    public void ChangeSign(bool isLeft, Sprite signImage)
    {
        if (isLeft)
        {
            intersectionLeftSign.GetComponent<SpriteRenderer>().sprite = signImage;
            isLeftPathGood = true;
        }
        else
        {
            intersectionRightSign.GetComponent<SpriteRenderer>().sprite = signImage;
            isRightPathGood = true;
        }
    }
}

using UnityEngine;

public enum BusStreetTileType
{
    StraightTile,
    StraightTileCrossing,
    IntersectionTile,
    InvertedIntersectionTile,
    LeftCurveTile,
    RightCurveTile,
    IntersectionT,
    SchoolEndTile,
    HouseEndTile,
    LibraryEndTile
}

public enum BusStreetTilePath
{
    NotPath,
    PathOne,
    PathTwo,
    AllPaths
}

public enum BusStreetTileWeather
{
    Clear,
    Stormy,
    Snowy
}

/// <summary>
/// One cell of a level's layout: the tile, its 1-based grid position, its rotation in degrees,
/// which path it belongs to, its weather and, for an intersection, the tiles a turn adds.
/// </summary>
[System.Serializable]
public class BusStreetTiles
{
    public BusStreetTileType type;
    public BusStreetTilePath path;
    public Vector2 position;
    public float rotation;
    public BusStreetTileWeather weather;
    public int leftTurnAddTiles;
    public int rightTurnAddTiles;
}

/*
 * Saved asset holding a list of spline nodes, the same type GenerateSpline accepts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
[CreateAssetMenu(fileName = "New Landscape", menuName = "CalterelBus/Landscape") ]
public class LandscapeData : ScriptableObject
{
    public List<SplineNode> nodes;
}

/*
 * Holds a list of map points that starts empty and is filled by callers.
 */
using UnityEngine;
using System.Collections.Generic;


public class WorldPath
{
    public List<Point> Path = new List<Point>();
}

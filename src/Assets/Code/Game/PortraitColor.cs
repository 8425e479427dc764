/*
 * A named pair of colors, From and To, serializable so Unity can store it.
 */
using System;
using UnityEngine;

[Serializable]
public class PortraitColor
{
    public string Name;
    public Color From;
    public Color To;
}

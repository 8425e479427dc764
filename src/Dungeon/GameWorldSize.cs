/*
 * World size choices, ordered Tiny, Small, Normal, Large, Huge, Enormous.
 */
using System;

[Serializable]
public enum GameWorldSize
{
    Tiny,
    Small,
    Normal,
    Large,
    Huge,
    Enormous,
}

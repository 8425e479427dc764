/*
 * Serializable world settings: an id and the world's size.
 */
using System;

[Serializable]
public class GameWorldSettings
{
    public int Id;
    public GameWorldSize WorldSize;
}

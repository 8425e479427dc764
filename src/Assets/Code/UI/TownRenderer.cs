/*
 * Holds a draw order and background texture for the town view, next to a required TownUI.
 */
using UnityEngine;

[RequireComponent(typeof(TownUI))]
public class TownRenderer : MonoBehaviour
{
    public int DrawOrder;
    public Texture Background;
}

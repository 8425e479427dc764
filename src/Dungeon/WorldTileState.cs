/// <summary>
/// Map tile visibility: Hidden, Shrouded or Visible.
/// </summary>
public enum WorldTileState
{
    Hidden,
    Shrouded,
    Visible
}

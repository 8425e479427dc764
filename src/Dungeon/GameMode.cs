/// <summary>
/// Top-level game modes, from start and main menu to world, town and adventure.
/// </summary>
public enum GameMode
{
    Start,
    MainMenu,
    World,
    Town,
    Adventure,
}

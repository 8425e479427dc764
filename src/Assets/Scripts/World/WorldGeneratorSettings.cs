/// <summary>
/// World size and random seed for generation; Seed stays 0 unless it is set.
/// </summary>
public class WorldGeneratorSettings
{
    public GameWorldSize Size;
    public int Seed;

    public WorldGeneratorSettings(GameWorldSize size)
    {
        Size = size;
    }
}

using UnityEngine;

public class PlayerInventoryHud : MonoBehaviour
{
    public Character SelectedCharacter { get; set; }

    public static string GetAttributeNameShort(Attribute attr)
    {
        switch (attr)
        {
            case Attribute.Strength: return "STR";
            case Attribute.Endurance: return "END";
            case Attribute.Agility: return "AGI";
            case Attribute.Speed: return "SPD";
            case Attribute.Intelligence: return "INT";
            case Attribute.Will: return "WIL";
            default: return string.Empty;
        }
    }
}

using UnityEngine;

[RequireComponent(typeof(TownUI))]
public class TownRenderer : MonoBehaviour
{
    public int DrawOrder;
    public Texture Background;

    void OnGUI()
    {
        GameUI.Setup();
        GUI.depth = DrawOrder;
        GUI.DrawTexture(new Rect(0, 0, GameUI.ScreenWidth, GameUI.ScreenHeight), Background);

        // each lot's building, drawn with its world map icon where the town camera sees the lot
        AnimatedTextureAtlas atlas = FlowController.Instance.WorldTextures;
        foreach (BuildingUI lot in GetComponentsInChildren<BuildingUI>())
        {
            int frame = atlas.FindAnimation(lot.Building.Type.WorldIconName).Frames[0];
            Vector3 pos = Camera.main.WorldToScreenPoint(lot.transform.position);
            GameUI.DrawTexture(atlas, frame, pos.x, GameUI.ScreenHeight - pos.y - atlas.Entries[frame].Rect.height / 2, TextAlignment.Center);
        }
    }
}

/*
 * Generate, run from the component's context menu, starts a new game, builds a world from the
 * settings and textures, enters world mode and renders the map; OnGUI centres that map while
 * ShowMap is on.
 */
using UnityEngine;

public class WorldRandomizer : MonoBehaviour
{
	public bool ShowMap;
	
	public GameWorldSettings WorldSettings;
	public TextureAtlas WorldTextures;
	
	public Texture2D WorldMap;

	[ContextMenu("Generate")]
	private void Generate()
	{
		Game.NewGame();
		Game.World.Generate(WorldSettings, WorldTextures);
		Game.SetMode(GameMode.World);
		WorldMap = WorldUI.CreateMap(Game.World);
	}

	private void OnGUI()
	{
		if(ShowMap && null != WorldMap)
		{
			var r = GameUI.CenterRect(WorldMap.width, WorldMap.height, Screen.width, Screen.height);
			GUI.DrawTexture(r, WorldMap);
		}
	}
}

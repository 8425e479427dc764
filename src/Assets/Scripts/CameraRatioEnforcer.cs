using UnityEngine;

public class CameraRatioEnforcer : MonoBehaviour
{
	public Vector2 Offset;

	Rect m_originalRect;

	void Start()
	{
		// The inspector-set rect is kept so that it scales and offsets the enforced viewport on
		// every frame.
		m_originalRect = camera.rect;
		SetViewport ();
	}

	void Update()
	{
		SetViewport ();
	}

	[ContextMenu("Set Viewport")]
	void SetViewport()
	{
		//make sure screen size is tied to a pixel ratio of 1:1
		int ratioW = Screen.width / (int)GameUI.ScreenWidth;//960
		int ratioH = Screen.height / (int)GameUI.ScreenHeight;//720
		int ratio = Mathf.Min (ratioW, ratioH);//18
		
		// The viewport covers an integer multiple of the base size. A screen twice the base width
		// and three times its height gives a ratio of 2. A screen smaller than the base gives a
		// ratio of 0 and a zero-size viewport.
		float w = GameUI.ScreenWidth * ratio / Screen.width;
		float h = GameUI.ScreenHeight * ratio / Screen.height;
		float x = (1 - w) * 0.5f;
		float y = (1 - h) * 0.5f;
		int newX = (int)(x * Screen.width);
		// The border is rounded down to an even pixel count.
		newX = newX - (newX % 2);
		x = newX / (float)Screen.width;
		
		int newY = (int)(y * Screen.height);
		newY = newY - (newY % 2);
		y = newY / (float)Screen.height;
		
		
		//apply any movement inside the black border
		//needs to be multiplied by the viewport size or else the movement gets proportionally larger as the viewport becomes larger
		x += m_originalRect.x * w + Offset.x;
		y += m_originalRect.y * h + Offset.y;
		w *= m_originalRect.width;
		h *= m_originalRect.height;
		
		camera.rect = new Rect (x, y, w, h);
	}
}

/*
 * Shows one delayed tooltip at a time. Controls report their area and text through SetToolTip, and
 * OnGUI draws the text near the mouse once the mouse has stayed inside that area for TimeLimit
 * seconds.
 */
using UnityEngine;
using System;

public class ToolTipUI : MonoBehaviour 
{
	public static ToolTipUI Instance;

	public float TimeLimit;

	public Rect ToolRegion;
	public string Message;
	public	float LastTime;

	public Vector2 Offset;


	/// <summary>
	/// Calling this every frame with the same tip keeps LastTime, so the delay counts only from the
	/// first call.
	/// </summary>
	public static void SetToolTip(Rect area, string msg )
	{
		bool sameTip = Instance.Message == msg && Instance.ToolRegion == GameUI.ToGame(area);

		if (!sameTip)
		{
			Instance.LastTime = Time.time;
		}

		Instance.ToolRegion = GameUI.ToGame(area);
		Instance.Message = msg;
	}

	void Awake()
	{
		if (null != Instance)
		{
			Destroy(gameObject);
		}
		else
		{
			Instance = this;
		}
	}

	void OnGUI()
	{
		if (string.Empty != Message)
		{
			if (ToolRegion.Contains(GameUI.MousePosition))
			{
				float dt = Time.time - LastTime;
				if (dt > TimeLimit )
				{
					GameUI.Setup();

					Vector2 size = GameUI.MeasureText(Message);

					// Keeps the label on screen. For example, with a screen width of 800 and text
					// 120 wide, mouse x 750 plus offset 10 gives 760, which is clamped down to
					// 680.
					float x = Mathf.Clamp(GameUI.MousePosition.x + Offset.x, 0, GameUI.ScreenWidth - size.x);
					float y = Mathf.Clamp(GameUI.MousePosition.y + Offset.y, 0, GameUI.ScreenHeight - size.y);

					GameUI.Label(x, y, Message);
				}
			}
			else
			{
				Message = string.Empty;
			}
		}
	}
}

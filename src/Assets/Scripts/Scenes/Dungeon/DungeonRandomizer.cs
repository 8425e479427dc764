/*
 * Builds a random dungeon at startup and again whenever its frame-counted timer passes Timer, and
 * saves one numbered screenshot shortly after each build.
 */
using UnityEngine;

public class DungeonRandomizer : MonoBehaviour
{
	public float Timer = 10.0f;
	private float m_timer = 0.0f;

	public DungeonStyle[] Styles;

	private int m_screenShotCounter = 0;
	private bool m_ssTaken;

	private void Start()
	{
		NewDungeon();
	}

	private void Update()
	{
		// Adds a fixed 1/30 each frame whatever the frame time, so a Timer of 10 means 300 frames.
		m_timer += 1.0f/30.0f;
		if(m_timer > Timer)
		{
			m_timer -= Timer;
			m_ssTaken = false;
			NewDungeon();
		}

		// One screenshot is taken half a unit into each cycle, with the counter padded to four
		// digits, so 7 becomes 0007.
		if(m_timer > 0.5f && ! m_ssTaken)
		{
			m_ssTaken = true;
			Application.CaptureScreenshot("c:/temp/ss/dgn_" + m_screenShotCounter.ToString("D4") + ".png");
			m_screenShotCounter++;
		}
	}

	private void NewDungeon()
	{
		Dungeon dungeon = GameObject.Find("Dungeon").GetComponent<Dungeon>();
		dungeon.Style = RandomEx.FromArray(Styles);
		dungeon.Seed = Random.Range(int.MinValue, int.MaxValue);
		// Integer Range excludes 32, so widths and heights run from 12 to 31.
		dungeon.Width = Random.Range(12, 32);
		dungeon.Height = Random.Range(12, 32);
		dungeon.CreateDungeon();

		// look at center
		Camera.main.GetComponent<CameraOrbiter>().Target = new Vector3(dungeon.Width/2, 0.0f, dungeon.Height/2);

		RenderSettings.ambientLight = Color.black;
		RenderSettings.fog = false;
	}

}

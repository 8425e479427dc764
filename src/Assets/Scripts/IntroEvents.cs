/*
 * IntroEvent records its start time and owning player in Begin, and its Update destroys it and its
 * children once Length seconds have passed, unless Static is set. The subclasses build on that
 * lifetime. Fade tweens a full-screen colour, and Image clones a named Part and fades its alpha
 * in. RemoveImage fades matching images out and then releases them to end. Text draws a drifting
 * label that fades in and out. Wait pauses the player until no other non-static event remains
 * under it.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// Intro event.
/// </summary>
public class IntroEvent : MonoBehaviour
{
	public bool Static = false;
	public float Length = 0.0f;
	protected float StartTime = 0f;
	protected IntroAnimationPlayer Player;
	
	/// <summary>
	/// Seconds since Begin; this counts up, unlike the player's ClipTime, which counts down.
	/// </summary>
	protected float ClipTime { get { return Time.time - StartTime; } }

	public virtual void Begin (string command, string parameter) {
		StartTime = Time.time;
		Player = transform.parent.GetComponent<IntroAnimationPlayer>();
	}

	public virtual void End () {
		foreach (Transform t in transform)
			Destroy(t.gameObject);
		
		Destroy(gameObject);
	}

	public virtual void Update () {
		// A Static event never ends on its own; other code must clear Static and Length, as
		// RemoveImage does.
		if (!Static && Time.time - StartTime >= Length) {
			End ();
		}
	}
}

/// <summary>
/// Intro event fade.
/// </summary>
public class IntroEventFade : IntroEvent
{
	public Color StartColor;
	public Color EndColor;

	public void OnGUI ()
	{
		GameUI.Setup();

		float elapsed = Time.time - StartTime;
		// Example: with Length 2 and 1 second elapsed, clip is 0.5 and the screen is tinted
		// halfway between StartColor and EndColor.
		float clip = Mathf.Clamp01 (elapsed / Length);
		
		Color current = Color.Lerp (StartColor, EndColor, clip);
		
		GUI.color = current;
		
		GUI.DrawTexture (new Rect (0, 0, Screen.width, Screen.height), GameUI.White);
	}
}

/// <summary>
/// Intro event image.
/// </summary>
public class IntroEventImage : IntroEvent
{
	public string ImageName;
	public Color BaseColor = Color.white;

	public override void Begin (string command, string parameter) {
		base.Begin (command, parameter);

		// Parts are matched by object name; if none matches, the event keeps living with no child,
		// and ImageName stays unset, so RemoveImage cannot target it by name.
		var part = Player.Parts.Find (p => p.name == parameter);

		if (null == part)
		{
			Debug.LogWarning("Missing Image : " + parameter);
			return;
		}

		ImageName = parameter;
		part = Instantiate (part) as Transform;
		part.renderer.material.color = BaseColor;
		// Parenting the clone makes End destroy it and lets Update recolour it.
		part.parent = transform;
	}

	public override void Update () {
		base.Update ();
		
		// Alpha rises from 0 to 1 over Length; for example, with Length 2 at 0.5 seconds, alpha is
		// 0.25.
		float clip = Mathf.Clamp01 (ClipTime / Length);
		
		foreach (Transform t in transform) {
			t.renderer.material.color = new Color (BaseColor.r, BaseColor.g, BaseColor.b, clip);
		}
	}
}

public class IntroEventRemoveImage : IntroEvent
{
	private List<IntroEventImage> m_images;

	public override void Begin (string command, string parameter) {
		base.Begin (command, parameter);

		// Gathers every IntroEventImage under the player; "*" keeps all of them, and any other
		// parameter keeps only images whose ImageName equals it.
		m_images = Player.GetComponentsInChildren<IntroEventImage>().ToList();
		
		if (parameter != "*")
		{
			m_images.RemoveAll(img => img.ImageName != parameter);
		}
	}
	
	public override void Update () {
		base.Update ();
		
		float clip = 1f - Mathf.Clamp01 (ClipTime / Length);
		
		foreach (IntroEventImage image in m_images)
		{
			// Once fully faded, each image is made non-static with zero Length, so its own Update
			// ends it.
			if (clip == 0)
			{
				image.Length = 0;
				image.Static = false;
			}

			foreach (Transform t in image.transform) {
				t.renderer.material.color = new Color (image.BaseColor.r, image.BaseColor.g, image.BaseColor.b, clip);
			}
		}
	}

	public override void End ()
	{
		// Releases the images again on End, so they end even if the fade never reached exactly
		// zero.
		foreach (IntroEventImage image in m_images)
		{
			image.Length = 0;
			image.Static = false;
		}

		base.End ();
	}
}

public class IntroEventText : IntroEvent
{
	public string	Text;
	public Rect		Position;
	public Vector2	Velocity;
	public float	FadeTime;
	
	private Color	m_color;
	
	public override void Begin (string command, string parameter) {
		base.Begin (command, parameter);
		Text = parameter;
		Position = transform.parent.GetComponent<IntroAnimationPlayer> ().TextRect;
	}
	
	public override void Update ()
	{
		base.Update ();
		
		// Example: with FadeTime 1 and Length 4, at 0.5s fadeIn is 0.5 and fade is 0.5; at 3.5s
		// fadeOut is 0.5; in between, both are at least 1, so the label is opaque.
		float fadeIn = Mathf.Clamp01 (ClipTime / FadeTime);
		float fadeOut = Mathf.Clamp01 ((Length - ClipTime) / FadeTime);
		
		float fade = Mathf.Min (fadeIn, fadeOut);
		
		m_color = new Color (1f, 1f, 1f, fade);
	}
	
	public void OnGUI ()
	{
		GameUI.Setup ();
		GUI.contentColor = m_color;
		
		// The label starts at Position and moves by Velocity pixels per second since Begin.
		Rect actualRect = new Rect (Position.x + ClipTime * Velocity.x, Position.y + ClipTime * Velocity.y, Position.width, Position.height);
		GameUI.Label (actualRect, Text);
	}
}

public class IntroEventWait : IntroEvent
{
	public override void Begin (string command, string parameter) {
		base.Begin (command, parameter);
		
		Player.Paused = true;
	}
	
	public override void Update ()
	{
		// Counts sibling events under the player that are neither static nor waits; while any
		// remain, the wait renews itself with a 1 second Length from now, so a click that zeroes
		// Length does not end it early.
		int nonStatic = 0;
		foreach (Transform t in Player.transform)
		{
			IntroEvent evt = t.GetComponent<IntroEvent>();
			
			if (evt != null && !evt.Static && evt as IntroEventWait == null)
			{
				++nonStatic;
			}
		}
		
		if (nonStatic > 0)
		{
			Length = 1f;
			StartTime = Time.time;
		}
		else
		{
			// With nothing left running, a zero Length lets base.Update end the wait this frame.
			Length = 0;
		}
		
		base.Update ();
	}
	
	public override void End ()
	{
		base.End ();
		
		// Unpausing lets the player's Update resume reading script lines; Destroy is deferred, so
		// Player is still usable here.
		Player.Paused = false;
	}
}

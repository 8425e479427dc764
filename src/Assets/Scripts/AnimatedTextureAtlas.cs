/*
 * Extends the texture atlas with named frame-sequence animations. FindAnimationIndex matches Name
 * exactly, and FindAnimation returns that entry, or null when no name matches.
 */
using System;

[Serializable]
public class TextureAnimationEntry
{
	public string Name;
	public int NumFrames;
	public float FrameRate;
	public int[] Frames;
	public float Length { get { return NumFrames * FrameRate; } }
}

[Serializable]
public class AnimatedTextureAtlas : TextureAtlas
{
	public TextureAnimationEntry[] Animations;

	public int FindAnimationIndex(string name)
	{
		return Array.FindIndex(Animations, (TextureAnimationEntry e) => e.Name == name);
	}
	public TextureAnimationEntry FindAnimation(string name)
	{
		int index = FindAnimationIndex(name);
		if(index != -1)
		{
			return Animations[index];
		}
		return null;
	}
}

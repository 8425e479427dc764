/*
 * Animates a sprite by pointing every child mesh material at one frame of a texture atlas. Each
 * state holds three animation entries, for front, side and rear, and the MonsterController's
 * direction selects which one plays. Update advances time, picks the frame, and swaps in the next
 * state when the current animation ends. PlayAnimation starts a named animation; when it ends,
 * NextAnimation returns to the idle set unless a Next set is present. Materials are rewritten only
 * when the frame or direction changes.
 */
using UnityEngine;
using System.Xml.Serialization;

/// <summary>
/// Playback of one three-direction animation set: elapsed time, current frame, and an optional set
/// to play after it.
/// </summary>
internal class SpriteAnimationState
{
    public float Time;
    public int Frame;
    public AnimatedTextureAtlas Texture;
    public TextureAnimationEntry[] Animation;
    public TextureAnimationEntry[] Next;
}

public class SpriteAnimator : MonoBehaviour
{
    public string PrefixFront = string.Empty;
    public string PrefixSide = string.Empty;
    public string PrefixRear = string.Empty;
    public float PlaybackSpeed = 1.0f;
    public AnimatedTextureAtlas Texture;

    private TextureAnimationEntry m_defaultFront;
    private TextureAnimationEntry m_defaultSide;
    private TextureAnimationEntry m_defaultRear;

    SpriteAnimationState m_current;
    /// <summary>
    /// Indexes the three-entry Animation arrays and is copied from MonsterController.Direction on
    /// each Update, so it must be 0, 1 or 2.
    /// </summary>
    int m_direction;

    void Start()
    {
        // A missing idle animation falls back to the atlas's first animation.
        m_defaultFront = Texture.FindAnimation(PrefixFront + "idle") ?? Texture.Animations[0];
        m_defaultSide = Texture.FindAnimation(PrefixSide + "idle") ?? Texture.Animations[0];
        m_defaultRear = Texture.FindAnimation(PrefixRear + "idle") ?? Texture.Animations[0];

        // The frame is Time divided by FrameRate, so FrameRate works as seconds per frame and the
        // random start lands somewhere within the first front idle frame.
        m_current = new SpriteAnimationState()
        {
            Time = m_defaultFront.FrameRate * Random.value,
            Texture = Texture,
            Animation = new TextureAnimationEntry[] {
                m_defaultFront,
                m_defaultSide,
                m_defaultRear
            }
        };

        UpdateMaterials(m_current);
    }

    void Update()
    {
        m_current.Time += Time.deltaTime * PlaybackSpeed;

        bool updateMaterial = false;

        // Time past the end carries into the next state: with Length 1.0 and Time 1.25, the next
        // animation starts at 0.25.
        if(m_current.Time > m_current.Animation[m_direction].Length)
        {
            NextAnimation(m_current.Time - m_current.Animation[m_direction].Length);
            updateMaterial = true;
        }        
        else
        {
            // With FrameRate 0.1 and Time 0.35 this gives frame 3, clamped to the last frame of
            // the animation.
            int frame = Mathf.FloorToInt(m_current.Time / m_current.Animation[m_direction].FrameRate);
            frame = Mathf.Clamp(frame, 0, m_current.Animation[m_direction].NumFrames - 1);
            if (frame != m_current.Frame)
            {
                m_current.Frame = frame;
                updateMaterial = true;
            }
        }

        // Requires a MonsterController on the same object, which is looked up on every frame.
        int direction = GetComponent<MonsterController>().Direction;
        if(m_direction != direction)
        {
            updateMaterial = true;
            m_direction = direction;
        }


        if (updateMaterial)
            UpdateMaterials(m_current);
    }

    private void UpdateMaterials(SpriteAnimationState state)
    {
        MeshRenderer [] mrs = gameObject.GetComponentsInChildren<MeshRenderer>();
        // Clamps the frame to the selected direction's frame count, since front, side and rear
        // animations can have different lengths.
        state.Frame = Mathf.Clamp(state.Frame, 0, state.Animation[m_direction].Frames.Length - 1);
        // Frames holds atlas entry indexes; that entry's UV rect becomes the texture scale and
        // offset of each material.
        TextureAtlasEntry entry = Texture.Entries[state.Animation[m_direction].Frames[state.Frame]];
        
        // update all materials
        foreach(MeshRenderer mr in mrs)
        {
            foreach(Material mat in mr.materials)
            {
                mat.mainTextureScale = new Vector2(entry.UvRect.width, entry.UvRect.height);
                mat.mainTextureOffset = new Vector2(entry.UvRect.x, entry.UvRect.y);
                mat.mainTexture = Texture.Texture;
            }
        }
    }

    private void NextAnimation(float startTime)
    {
        TextureAnimationEntry front = m_defaultFront;
        TextureAnimationEntry side = m_defaultSide;
        TextureAnimationEntry rear = m_defaultRear;
        
        // A Next set, when present, replaces the idle defaults.
        if (null != m_current.Next)
        {
            front = m_current.Next[0];
            side = m_current.Next[1];
            rear = m_current.Next[2];
        }

        SpriteAnimationState next = new SpriteAnimationState
        {              
            Animation = new TextureAnimationEntry[] { front, side, rear},
            Texture = Texture,
        };
        // Leftover time carries over only on the return to idle; a Next set starts at time zero
        // and frame zero.
        if (null == m_current.Next)
        {
            next.Time = startTime;
            next.Frame = Mathf.FloorToInt(startTime / next.Animation[m_direction].FrameRate);
        }

        m_current = next;
    }

    public void PlayAnimation(string action, bool directional = false)
    {
        TextureAnimationEntry front;
        TextureAnimationEntry side;
        TextureAnimationEntry rear;
        // Directional actions look up a name for each direction and use the front animation
        // wherever side or rear is missing; otherwise all three directions share the front
        // animation.
        if (directional)
        {
            front = Texture.FindAnimation(PrefixFront + action);
            side = Texture.FindAnimation(PrefixSide + action) ?? front;
            rear = Texture.FindAnimation(PrefixRear + action) ?? front;
            
        }
        else
        {
            front = Texture.FindAnimation(PrefixFront + action);
            side = front;
            rear = front;
        }

        // An action with no front animation leaves the current animation playing.
        if (null != front)
        {
            m_current = new SpriteAnimationState
            {
                Animation = new TextureAnimationEntry[] { front, side, rear },
                Texture = Texture,
            };

            UpdateMaterials(m_current);
        }
    }
}

/*
 * Runs a timed battle visual that calls Apply once its playing time has elapsed. Start works out
 * that time from the child particle systems and animations, scaled by LengthModifier and raised to
 * at least MinLength. Update then advances a timer each frame until the length is reached.
 * Initialize records the actor and a copy of the targets, and plays the optional sound.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// RequireComponent makes sure an AudioSource is present for the audio.PlayOneShot call in
/// Initialize.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class BattleAction : MonoBehaviour
{
    private float m_timer = 0.0f;
    private float m_length;

    public BattleActionTarget ActionTarget;
    public AudioClip Sound;
    public float MinLength;
    public float LengthModifier = 1.0f;

    /// <summary>
    /// Only Initialize sets m_actor and m_targets, so they stay null until it is called.
    /// </summary>
    protected Creature m_actor;
    protected List<Creature> m_targets;
    protected BattleManager m_manager;

    public BattleManager Manager
    {
        get { return m_manager; }
        set { m_manager = value; }
    }

    public bool IsDone()
    {
        return m_timer >= m_length;
    }

    protected void Start()
    {
        m_timer = 0.0f;

        // Worked example: a particle system of 1.5s and LengthModifier 2 gives 3; an animation
        // clip of 2s gives 4; MinLength 1 leaves the result at 4.
        m_length = 0.0f;
        var systems = this.GetComponentsInChildren<ParticleSystem>();

        foreach (var system in systems)
        {
            m_length = Mathf.Max(m_length, system.duration * LengthModifier);
        }

        var anims = this.GetComponentsInChildren<Animation>();
        foreach (var anim in anims)
        {
            m_length = Mathf.Max(m_length, anim.clip.length * LengthModifier);
        }

        m_length = Mathf.Max(m_length, MinLength);

        // With a zero length, Update never runs Apply because 0 < 0 is false, so Apply has to be
        // called here instead.
        if (m_length <= 0.0f)
        {
            Apply();
        }
    }

    public virtual void Initialize(Creature actor, List<Creature> targets)
    {
        m_actor = actor;
        // ToList copies the list, so later changes to the caller's list do not affect this action.
        m_targets = targets.ToList();

        if (Sound != null)
        {
            audio.PlayOneShot(Sound);
        }
    }

    protected virtual void Apply()
    {
    }

	private void Update ()
    {
        // The guard and the IsDone check together make Apply run exactly once, on the frame the
        // timer first reaches m_length.
        if (m_timer < m_length)
        {
            m_timer += Time.deltaTime;
            if (IsDone())
            {
                Apply();
            }
        }
	}
}

/*
 * Trap variant that copies its Sprung and Disarmed flags into Animator bools every time SetState
 * runs.
 */
using UnityEngine;

public class MovingTrap : Trap
{
    Animator m_animator;
    int m_keySprung;
    int m_keyDisarmed;
    
    // Use this for initialization
    protected new void Start()
    {
        m_keySprung = Animator.StringToHash("Sprung");
        m_keyDisarmed = Animator.StringToHash("Disarmed");
        m_animator = GetComponentInChildren<Animator>();
        // The animator and hash keys are set before base.Start, so any SetState call made from it
        // can use them.
        base.Start();
    }

    protected override void SetState(bool sprung, bool disarmed)
    {
        base.SetState(sprung, disarmed);
        // The properties are read after base.SetState, so the animator shows the state the base
        // stored.
        m_animator.SetBool(m_keySprung, Sprung);
        m_animator.SetBool(m_keyDisarmed, Disarmed);
    }
}

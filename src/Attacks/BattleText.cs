/*
 * Shows floating battle text that moves by Velocity each frame, fades through its material alpha
 * and destroys its GameObject once Lifetime seconds have passed.
 */
using UnityEngine;

public class BattleText : MonoBehaviour
{
    public float Lifetime = 0.0f;
    public float FadeStart = 0.0f;
    public Vector3 Velocity;
    public Color Color;
    private float m_timer;

    private void Start()
    {
        m_timer = Lifetime;
    }

    private void Update()
    {
        m_timer -= Time.deltaTime;
        if (m_timer <= 0.0f)
        {
            Destroy(gameObject);
            return;
        }

        // Alpha falls linearly from 1 at spawn to 0 when the timer reaches FadeStart: with
        // Lifetime 2, FadeStart 0.5 and timer 1.25, alpha = 0.75 / 1.5 = 0.5.
        float alpha = (m_timer - FadeStart) / (Lifetime - FadeStart);
        this.renderer.material.color = new Color(Color.r, Color.g, Color.b, alpha);
        transform.localPosition += Velocity * Time.deltaTime;
    }
}

/*
 * Magic fountain whose effect depends on FountainType. Health and Magic refill the HP or MP of
 * each living party member. Stats changes one base attribute chosen from the water's current hue.
 * Update cycles that hue only for Stats fountains and paints it onto the water, so the colour
 * shows which attribute changes and by how much. A click from within 0.4 units opens the dialog
 * through ForceInteraction, and drinking destroys the fountain.
 */
using System;
using System.Linq;
using UnityEngine;

public class Fountain : AdventureDialog
{
    /// <summary>
    /// Base hue speed in degrees per second; Update adds a sine wobble of up to ±0.5 to it.
    /// </summary>
    public float ColorChangeRate;
    public FountainType FountainType;
    /// <summary>
    /// Current hue in degrees. Update keeps it below 360, and it starts at a random value so
    /// fountains differ.
    /// </summary>
    float m_hue;
    Material m_waterMaterial;

	// Use this for initialization
    protected new void Start()
    {
        base.Start();

        Active = false;

        Options = new string[] { "Leave", "Drink" };
        Title = "Magic Fountain";
        Text = "You have found a magic fountain, the liquid has a strange glow.\n\nDo you drink from it?";

        m_hue = UnityEngine.Random.value * 360.0f;

        // The prefab must have at least two materials on its first child's renderer; the second
        // one is recoloured.
        m_waterMaterial = transform.GetChild(0).renderer.materials[1];

        // Stats fountains get no fixed colour here, because Update sets theirs every frame.
        switch (FountainType)
        {
            case FountainType.Health: m_waterMaterial.color = new Color(1.0f, 0.0f, 0.0f, 0.8f); break;
            case FountainType.Magic: m_waterMaterial.color = new Color(0.0f, 0.0f, 1.0f, 0.8f); break;
        }


    }

    /// <summary>
    /// HSV to RGB conversion. The hue in degrees is split into six 60° sectors: ind picks the
    /// sector and fr the position inside it. For example, h=90, s=1, v=0.8 gives ind 1 and fr 0.5,
    /// so r=q=0.4, g=0.8, b=p=0.
    /// </summary>
    Color HSV2Color(float h, float s, float v)
    {
        Color result = new Color(0, 0, 0, 1);
        // With zero or negative saturation, the result is grey at level v only when the hue is
        // NaN; otherwise it is black.
        if (s <= 0)
        {
            if (float.IsNaN(h))
            {
                result.r = v;
                result.g = v;
                result.b = v;
                return result;
            }
            result.r = 0;
            result.g = 0;
            result.b = 0;
            return result;
        }

        float hh = h;
        // A hue of exactly 360 wraps to 0 so that ind stays within 0..5.
        if (hh >= 360) hh = 0;
        hh /= 60.0f;

        long ind = (long)hh;
        float fr = hh - ind;
        float p = v * (1.0f - s);
        float q = v * (1.0f - s * fr);
        float t = v * (1.0f - s * (1.0f - fr));

        switch (ind)
        {
            case 0:
                result.r = v;
                result.g = t;
                result.b = p;
                break;
            case 1:
                result.r = q;
                result.g = v;
                result.b = p;
                break;
            case 2:
                result.r = p;
                result.g = v;
                result.b = t;
                break;
            case 3:
                result.r = p;
                result.g = q;
                result.b = v;
                break;
            case 4:
                result.r = t;
                result.g = p;
                result.b = v;
                break;
            case 5:
            // Any other sector index, such as one from a negative hue, also lands here.
            default:
                result.r = v;
                result.g = p;
                result.b = q;
                break;
        }
        return result;
    }

    protected override void Choice(string choice)
    {
        if (choice == "Drink")
        {
            Transform player = Dungeon.Instance.GetActivePlayer();
            Party p = player.GetComponent<PartyComponent>().Party;
            switch (FountainType)
            {
                case FountainType.Stats:
                    Attribute[] attribs = { Attribute.Strength, Attribute.Endurance, Attribute.Intelligence, Attribute.Speed, Attribute.Will, Attribute.Agility };
                    // The 30° shift centres each attribute's 60° band on m_hue. For m_hue=60:
                    // h=90, affectedStat=1 (Endurance), hh=0, v=0, bonus=+6. For m_hue=85: h=115,
                    // hh=25, v=5, bonus=-4. The bonus falls off from the band's centre toward its
                    // edges.
                    float h = m_hue + 30;
                    while (h >= 360) h -= 360;
                    // h has been wrapped into [0,360), so the index is 0..5 and fits attribs.
                    int affectedStat = (int)(h / 60.0f);
                    Attribute stat = attribs[affectedStat];
                    float hh = ((int)h) - affectedStat * 60 - 30;
                    int v = Mathf.FloorToInt(hh / 5);
                    int bonus = 6 - Mathf.Abs(v) * 2;
                    // v=±3 would give a bonus of 0; it is raised to +1 so the attribute always
                    // changes.
                    if (bonus == 0)
                        bonus = 1;
                    foreach (var a in p.LivingMembers)
                    {
                        int abilityScore = a.BaseAttributes.GetAttribute(stat) + bonus;
                        // The attribute is floored at 0, so a negative bonus cannot push it below
                        // zero.
                        abilityScore = Mathf.Max(0, abilityScore);
                        a.BaseAttributes.SetAttribute(stat, abilityScore);
                        a.UpdateStats();
                        MessageLog.AddMessage(a.Name + " is changed, " + stat.ToString() + " " + bonus.ToString("+#;-#;0,3"));
                    }
                    break;
                case FountainType.Health:
                    foreach (var a in p.LivingMembers)
                    {
                        a.Stats.HP = a.Stats.MaxHP;
                        MessageLog.AddMessage(a.Name + " is refreshed");
                    }
                    break;
                case FountainType.Magic:
                    foreach (var a in p.LivingMembers)
                    {
                        a.Stats.MP = a.Stats.MaxMP;
                        MessageLog.AddMessage(a.Name + " is recharged");
                    }
                    break;
            }
            // The fountain is destroyed after any drink, whatever its type.
            UnityEngine.Object.DestroyObject(gameObject);
        }
        Active = false;
    }

    // Update is called once per frame
    void Update()
    {
        switch (FountainType)
        {
            case FountainType.Stats:
                // The speed wobbles with a sine whose phase depends on the fountain's position, so
                // fountains in different places drift out of step.
                m_hue += (ColorChangeRate + 0.5f * Mathf.Sin(Time.time + transform.position.x * (transform.position.y + 1))) * Time.deltaTime;
                while (m_hue >= 360)
                    m_hue -= 360;
                Color color = HSV2Color(m_hue, 1.0f, 0.8f);
                color.a = 0.8f;
                m_waterMaterial.color = color;
                break;
        }
    }

    void OnMouseUpAsButton()
    {
        if (!Active && m_turnManager.Mode == TurnManager.TurnModes.Adventure && !m_turnManager.Paused)
        {
            Transform player = Dungeon.Instance.GetActivePlayer();
            Vector3 person = player.position;
            // Distance is measured from the player to the fountain's position with y set to 0, so
            // the player must stand on or very near its tile.
            float d = Vector3.Distance(person, new Vector3(transform.position.x, 0, transform.position.z));
            Debug.Log("Distance " + d);
            if (d < 0.4f)
            {
                Active = true;
                m_turnManager.ForceInteraction(this);
            }
            else
            {
                Debug.Log("Too far to act " + transform.position);
            }
        }
    }
}

/*
 * Floor trap that damages a party stepping onto it and can be disarmed by clicking it from an
 * adjacent tile. Start ties Level to the dungeon depth and applies the saved Sprung and Disarmed
 * flags through SetState, which subclasses may extend. Entering an armed trap springs it. A click
 * runs AttemptDisarmTrap, which springs the trap on failure. UpdateTurn re-arms a sprung trap
 * after ResetTimer turns.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Linq;

public class Trap : InteractiveObject
{
    public int DamageMin = 1;
    public int DamageMax = 10;
    public int Level = 1;

    public bool Sprung = false;
    public bool Disarmed = false;
    public int ResetTimer = 0;
    int m_timer = 0;

    public AudioClip SoundSprung;
    public AudioClip SoundDisarmed;

    protected void Start()
    {
        base.Start();
        Dungeon dungeon = FindDungeon();
        // Overrides any Level set in the inspector, so damage, disarm difficulty and reward all
        // scale with depth.
        Level = dungeon.Level + 1;
        SetState(Sprung, Disarmed);
    }

    protected virtual void SetState(bool sprung, bool disarmed)
    {
        Sprung = sprung;
        Disarmed = disarmed;
    }

    public void UpdateTurn()
    {
        // A ResetTimer of 0 keeps a sprung trap sprung for good. With ResetTimer 3, the third
        // UpdateTurn after springing re-arms it.
        if (ResetTimer > 0 && Sprung && !Disarmed)
        {
            ++m_timer;
            if (m_timer >= ResetTimer)
            {
                m_timer = 0;
                SetState(false, false);
            }
        }
    }

    public override void OnObjectEnter(GameObject obj)
    {
        // Wandering monsters pass over the trap without setting it off.
        if (null != obj.GetComponent<MonsterWander>())
            return;

        if (!Sprung && !Disarmed)
        {
            SetState(true, false);
            SpringTrap(obj.GetComponent<PartyComponent>().Party, false);
        }
    }

    protected virtual void SpringTrap(Party party, bool disarmFailure)
    {
        foreach (var creature in party.LivingMembers)
        {
            int damage_min = DamageMin + Level;
            // With the defaults at Level 2, min is 1+2=3 and max is ceil(10*1.5)=15. The +1 below
            // is needed because Random.Range with ints excludes its upper bound, so damage is 3 to
            // 15.
            int damage_max = Mathf.CeilToInt(DamageMax * (Level * .5f + .5f));
            creature.Damage(UnityEngine.Random.Range(damage_min, damage_max + 1), DamageTypes.Neutral);
            creature.Effects.Add(new BattleEffectAttacked { Hit = true });

            if (creature is Monster && creature.Status != CreatureStatus.Alive)
            {
                creature.Object.GetComponent<MonsterController>().Kill(.5f);
            }
        }

        audio.PlayOneShot(SoundSprung);
        MessageLog.AddMessage("Trap Sprung, Ouch!", Color.red);
    }

    protected void AttemptDisarmTrap(Party party)
    {
        float chance = 0.3f;
        float skill_bonus = 0f;
        Creature best_disarmer = null;

        foreach (var creature in party.LivingMembers)
        {
            var disarm_trap = creature.Skills.Find(skill => skill.Name == "Disarm Traps");
            if (null != disarm_trap)
            {
                best_disarmer = creature;
                // Any member with the skill lifts the base chance from 0.3 to 0.75, and each such
                // member adds 0.05 per character level.
                chance = Mathf.Max(0.75f, chance);
                skill_bonus += creature.Level * 0.05f;
            }
        }

        // Trap level offsets the bonus: one level-4 disarmer against a Level 2 trap gives
        // 0.2-0.1=0.1, for 0.85. The clamp below caps the chance at 0.95.
        skill_bonus = Mathf.Max(0f, (skill_bonus - (Level * 0.05f)));

        float final_chance = Mathf.Clamp(chance + skill_bonus, 0f, 0.95f);
        var roll = UnityEngine.Random.value;
        bool success = roll <= final_chance;
        if (success)
        {
            audio.PlayOneShot(SoundDisarmed);
            m_turnManager.ShowRewardSimple("Trap Disarmed!", null, null, Level * 50);
        }
        else
        {
            MessageLog.AddMessage("Failed to Disarm: " + (int)(100 * final_chance) + "% Chance", Color.yellow);
            SpringTrap(party, true);
        }

        // Success leaves the trap disarmed and unsprung. Failure leaves it sprung, so clicks are
        // ignored until a reset.
        SetState(!success, success);
    }

    protected void OnMouseUpAsButton()
    {
        if (!Sprung && !Disarmed && TurnManager.TurnModes.Adventure == m_turnManager.Mode && !m_turnManager.Paused)
        {
            var playerobj = Dungeon.Instance.GetActivePlayer();
            var playerpos = playerobj.position;
            // The trap's height is dropped to 0 before measuring, and the band below accepts only
            // a tile about one unit away, never the player's own tile.
            float dist = Vector3.Distance(playerpos, new Vector3(transform.position.x, 0, transform.position.z));
            Debug.Log("Distance " + dist);
            if (dist <= 1.1f && dist > .9f)
            {
                var playerParty = playerobj.GetComponent<PartyComponent>();
                var party = playerParty.Party;
                AttemptDisarmTrap(party);
                m_turnManager.UserActed();
            }
            else
            {
                Debug.Log("Trap too far to disarm " + transform.position);
            }                
        }
    }

    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
        Sprung = reader.Read<bool>();
        Disarmed = reader.Read<bool>();
        ResetTimer = reader.Read<int>();
        m_timer = reader.Read<int>();
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);
        writer.Write(Sprung);
        writer.Write(Disarmed);
        writer.Write(ResetTimer);
        writer.Write(m_timer);
    }
}

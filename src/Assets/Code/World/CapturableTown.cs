/*
 * A town whose Alliance score, kept between 0 and Allied × 10, gives its alliance level by integer
 * division by 10. AdjustAlliance tells every building when that level changes and gives up
 * ownership once the level is Hostile. Interact takes ownership of an unowned town and resets the
 * score to Neutral. EnemyIndex and Alliance are saved after the base town's data and read back in
 * the same order.
 */
using UnityEngine;
using System.Xml;

public class CapturableTown : Town
{
    private const int AlliancePerLevel = 10;

    public int EnemyIndex;
    public int Alliance;

    public CapturableTown()
    {
    }

    public CapturableTown(WorldTownType type, Point pos) : base(type, pos)
    {
        Alliance = (int)TownAllianceLevel.Neutral * AlliancePerLevel;
    }

    private TownAllianceLevel AllianceLevel
    {
        // Integer division drops the remainder, so a score of 25 gives level value 2.
        get { return (TownAllianceLevel)(Alliance / AlliancePerLevel); }
    }

    public void AdjustAlliance(int delta)
    {
        // The level is captured before the change so it can be compared after clamping.
        var level = AllianceLevel;
        // The score is clamped to 0..Allied × 10, so the highest reachable level is exactly
        // Allied.
        Alliance = Mathf.Clamp(Alliance + delta, 0, (int)TownAllianceLevel.Allied * AlliancePerLevel);

        if (AllianceLevel != level)
        {
            foreach (var b in Buildings)
            {
                if (b != null)
                    b.AllianceChanged(AllianceLevel);
            }
        }

        // This runs on every call, not only when the level changes, so an owned town already at
        // Hostile is released by any adjustment.
        if (Owned && AllianceLevel == TownAllianceLevel.Hostile)
        {
            Owned = false;
            MessageLog.AddMessage(Name + " has turned against you", Color.red);
        }
    }

    public override bool Interact()
    {
        if (!Owned && InteractingParty != null)
        {
            Owned = true;
            Alliance = (int)TownAllianceLevel.Neutral * AlliancePerLevel;
            MessageLog.AddMessage(Name + " has joined you");
        }
        // Returns true when no party is interacting, whatever the base call returns.
        return base.Interact() || InteractingParty == null;
    }

    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);

        // The read order must match WriteXml exactly, or the values swap.
        EnemyIndex = reader.Read<int>();
        Alliance = reader.Read<int>();
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);

        writer.Write(EnemyIndex);
        writer.Write(Alliance);
    }
}

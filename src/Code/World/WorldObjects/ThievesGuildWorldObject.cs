/*
 * A guild that becomes available again more than 10 turns after it is cleared. When a multi-stage
 * quest completes, it places treasure at the end of the last stage. The treasure quality is 0 with
 * about one-third chance, and otherwise one less than the stage count. For example, four stages
 * give quality 3.
 */
using UnityEngine;
using System.Linq;

public class ThievesGuildWorldObject : InteractiveWorldObject
{
    public ThievesGuildWorldObject()
    {
    }

    public ThievesGuildWorldObject(WorldObjectType type, Point pos)
        : base(type, pos)
    {
    }

    public override void NextTurn()
    {
        base.NextTurn();

        if (Cleared && (Game.World.Turn - TurnCleared) > 10)
        {
            Cleared = false;
            Icon = 0;
        }
    }

    public override void QuestComplete(Quest q)
    {
        base.QuestComplete(q);

        MultiStageQuest msq = q as MultiStageQuest;
        if (msq == null) { return; }

        Point endPoint = msq.Stages.Last().End;
        int findStages = msq.Stages.Count - 1;

        MessageLog.AddMessage("You found the treasure!");
        int quality = (Random.value < 0.333f) ? 0 : findStages;
        Game.World.AddObject(new TreasureWorldObject(WorldObjectType.FindType("Treasure"), endPoint, quality));
    }
}

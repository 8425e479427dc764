/*
 * Single-step quest whose Goal decides where it finishes: GoTo and GoAndDo finish at End, while
 * ReturnTo and ReturnAndDo finish at Start. Begin places a map marker at that point unless
 * HideLocation is set. GoTo and ReturnTo also complete by moving onto the point, while all four
 * goals complete through CompleteMission there.
 */
using System;
using UnityEngine;
using System.Xml.Serialization;

[System.Serializable]
public class WorldQuest : Quest
{
    public WorldQuest()
    {

    }

    public WorldQuest(QuestType type, Point start, Point end)
        : base(type, start, end)
    {
    }

    public override void Begin()
    {
        base.Begin();

        SignalOwnersBegun();

        if (!Type.HideLocation)
        {
            switch (Type.Goal)
            {
                case QuestGoal.GoAndDo:
                case QuestGoal.GoTo:
                    // Completion later removes this marker by matching its position.
                    Game.World.Events.Add(new NotificationWorldEvent(End, WorldEventType.Info));
                    break;

                case QuestGoal.ReturnAndDo:
                case QuestGoal.ReturnTo:
                    Game.World.Events.Add(new NotificationWorldEvent(Start, WorldEventType.Reward));
                    break;
            }
        }
    }

    public override void PartyMoved( WorldParty wp, Point point )
    {
        // Goals that need an action at the target do not finish on arrival alone.
        if (Type.Goal != QuestGoal.GoTo && Type.Goal != QuestGoal.ReturnTo)
            return;
        
        switch (Type.Goal)
        {
            case QuestGoal.GoTo:
                if (point != End )
                    return;
                break;

            case QuestGoal.ReturnTo:
                if (point != Start)
                    return;
                break;
        }

        SignalOwnersComplete();
        // Removes every world event at this point, including the marker that Begin added.
        Game.World.Events.RemoveAll(e => { return e.Position == point; });

        Completed = true;
    }

    public override bool CompleteMission( Point point )
    {

        switch(Type.Goal)
        {
            case QuestGoal.GoAndDo:
            case QuestGoal.GoTo:
                if (point != End)
                    return Completed;
                break;

            case QuestGoal.ReturnAndDo:
            case QuestGoal.ReturnTo:
                if (point != Start)
                    return Completed;
                break;

            // A quest with no goal never finishes through missions.
            case QuestGoal.None:
                return Completed;
        }

        SignalOwnersComplete();

        Game.World.Events.RemoveAll(e => { return e.Position == point; });

        Completed = true;
        return Completed;
    }


}

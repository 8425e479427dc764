/*
 * Quest made of parallel phases, with one child quest per phase type, all begun together. Movement
 * and mission events go to every phase. CheckComplete then decides completion from how many phases
 * are done, using the type's CompleteAny flag.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;

public class MultiPhaseQuest : Quest
{
    public List<Quest> Phases;

    public MultiPhaseQuest()
    {
    }

    public MultiPhaseQuest(MultiPhaseQuestType type, Point start, Point end) : base( type, start, end )
    {
        Phases = new List<Quest>();

        foreach (QuestType qt in type.Phases)
        {
            Quest q = QuestType.CreateQuest(qt, start, end);
            Phases.Add(q);
        }

    }


    /// <summary>
    /// This quest's owners are signalled before the phases, which signal their own owners as they
    /// begin.
    /// </summary>
    public override void Begin()
    {
        SignalOwnersBegun();
        foreach( Quest quest in Phases )
        {
            quest.Begin();
        }
    }

    public override void PartyMoved(WorldParty wp, Point worldPoint)
    {
        foreach (Quest quest in Phases)
        {
            quest.PartyMoved(wp, worldPoint);
        }

        CheckComplete();
    }

    /// <summary>
    /// For example, with three phases and two done, the quest is complete if CompleteAny is set,
    /// and otherwise not until all three are done. Owners are signalled whenever the result is
    /// complete.
    /// </summary>
    private void CheckComplete()
    {
        int count = 0;

        foreach (Quest quest in Phases)
        {
            if (quest.Completed)
                count++;

        }

        if (((MultiPhaseQuestType)Type).CompleteAny )
            Completed = count > 0;
        else
            Completed = count == Phases.Count;

        if (Completed )
        {
            SignalOwnersComplete();
        }
    }

    public override bool CompleteMission(Point point)
    {
        // Finished phases are skipped so they are not completed a second time.
        foreach (Quest quest in Phases)
        {
            if (!quest.Completed)
            {
                quest.CompleteMission(point);
            }
        }

        CheckComplete();

        return Completed;
    }

    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
        // The phases follow the base fields, in the same order WriteXml writes them.
        SaveData.QuestList list = XmlReaderEx.Read<SaveData.QuestList>(reader);
        Phases = list.Quests;

    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);

        var list = new SaveData.QuestList {Quests = Phases};
        XmlWriterEx.Write<SaveData.QuestList>(writer, list );



    }


}

/*
 * Quest whose stages run one after another. CurrentStage indexes the only active child quest,
 * events go to that stage alone, and finishing it begins the next stage until all are done.
 */
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

public class MultiStageQuest : Quest
{
	public int CurrentStage;
	public List<Quest> Stages;

	public MultiStageQuest()
	{
	}

	public MultiStageQuest(MultiStageQuestType type, Point start, Point end) : base( type, start, end)
	{

		Stages = new List<Quest>();

		foreach( QuestType qt in type.Stages )
		{
			Quest q = QuestType.CreateQuest(qt, start, end);	
			Stages.Add(q);
		}
	}

	/// <summary>
	/// Needs at least one stage, because stage 0 is started unconditionally.
	/// </summary>
	public override void Begin()
	{
		CurrentStage = 0;
		Stages[0].Begin();
		SignalOwnersBegun();
	}

	public override void NextTurn()
	{
		base.NextTurn();

		Stages[CurrentStage].NextTurn();

		// a stage can only end during a turn by failing (its time ran out), and so the quest fails
		if (Stages[CurrentStage].Completed)
		{
			Completed = true;
		}
	}

	/// <summary>
	/// For example, with three stages, finishing index 2 moves CurrentStage to 3, which equals the
	/// count, so the whole quest completes.
	/// </summary>
	void NextStage()
	{
		++CurrentStage;

		if (CurrentStage < Stages.Count)
		{
			Stages[CurrentStage].Begin();

		}
		else
		{
			Completed = true;
			SignalOwnersComplete();
		}
	}

	public override void PartyMoved(WorldParty wp, Point worldPoint)
	{
			Stages[CurrentStage].PartyMoved( wp, worldPoint);

			if (Stages[CurrentStage].Completed)
			{
				NextStage();
			}
	}

	public override bool CompleteMission(Point point)
	{
		// The stage reports its own completion, and only then does the quest advance.
		if (Stages[CurrentStage].CompleteMission(point))
		{
			NextStage();
		}
        return Completed;
    }


    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);

        // CurrentStage is stored before the stage list, matching the order in WriteXml.
        CurrentStage = XmlReaderEx.Read<int>(reader);
        var list = XmlReaderEx.Read<SaveData.QuestList>(reader);
        Stages = list.Quests;
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);

        XmlWriterEx.Write<int>(writer, CurrentStage);
        var list = new SaveData.QuestList {Quests = Stages};
        XmlWriterEx.Write<SaveData.QuestList>(writer, list );
    }
}

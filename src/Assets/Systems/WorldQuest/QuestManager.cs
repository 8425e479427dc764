/*
 * Holds the active quests, and CreateQuestManager must run before any static call. Each event is
 * passed to every quest, and quests marked Completed are then removed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class QuestManager
{
	public static QuestManager Instance;

	public List<Quest> Quests;

	public QuestManager()
	{
		Quests = new List<Quest>();
	}

	public static void CreateQuestManager()
	{
		Instance = new QuestManager();
	}

    public static void CreateQuest( Quest quest )
    {
        Instance.Quests.Add(quest);
        quest.Begin();
    }

	static public void MissionComplete(Point point)
	{
		Instance.CompleteMission(point);
	}

	static public void PartyMoved(WorldParty wp, Point point)
	{
	    foreach( Quest quest in Instance.Quests )
	    {
            quest.PartyMoved(wp, point);
	    }

	    // Removal waits until after the loop, because changing the list inside a foreach would
	    // throw.
	    Instance.Quests.RemoveAll(q => { return q.Completed; });
	}

	static public void NextTurn()
	{
		foreach (Quest quest in Instance.Quests)
		{
			quest.NextTurn();
		}

		Instance.Quests.RemoveAll(q => { return q.Completed; });

	}

	void CompleteMission(Point point)
	{
		foreach( Quest quest in Quests )
		{
			quest.CompleteMission(point);
		}

		Quests.RemoveAll(q => { return q.Completed; });
	}






}

/*
 * Tracks whether the current mission goal is met and pays out once when it is. EndTurn checks the
 * monster-count goals, and FoundArtifact covers the artifact goal. CompleteMission awards gold and
 * fame and marks the quest done, guarded by m_missionComplete. That flag is cleared in OnEnable
 * and later decides the result reported when the party exits.
 */
using System.Linq;
using UnityEngine;

[RequireComponent( typeof( TurnManager ))]
public class MissionManager : MonoBehaviour
{
	public MissionType CurrentMission;

	private bool m_missionComplete = false;
	private TurnManager m_turnManager;
	private Dungeon m_dungeon;

	/// <summary>
	/// Needs a scene object named "Dungeon" carrying a Dungeon component when this awakes.
	/// </summary>
	void Awake() {
		m_turnManager = GetComponent<TurnManager>();
		m_dungeon = GameObject.Find("Dungeon").GetComponent<Dungeon>();
	}

	void OnEnable() {
		m_missionComplete = false;
	}


	void BeginTurn()
	{
		switch(CurrentMission) {
		case MissionType.Clear:
			// nothing yet
			break;
		}
	}

	void EndTurn()
	{
		switch(CurrentMission) {
		case MissionType.Clear:
		case MissionType.ClearMini:
			if(m_dungeon.GetMonsterCount() == 0) {
				CompleteMission();
			}
			break;
		case MissionType.KillCreature:
			// The boss goal counts the children of the monster container on the last floor, index
			// NumFloors-1.
			if(m_dungeon.GetMonsters(m_dungeon.NumFloors-1).GetChildCount() == 0) {
				CompleteMission();
			}
			break;
		}
	}

	/// <summary>
	/// The flag makes repeated calls within one run pay nothing. Gold is reward * level squared,
	/// with level clamped to at least 1, and fame is gold * multiplier. Example: a normal mission
	/// at level 3 gives 100*9 = 900 gold and 3600 fame; ClearMini at level 3 gives 25*9 = 225 gold
	/// and 225 fame.
	/// </summary>
	void CompleteMission() {
		if(!m_missionComplete) {
			int multiplier = 4;
			int reward = 100;
			if(CurrentMission == MissionType.ClearMini) {
				multiplier = 1;
				reward = 25;
			}
			
			m_missionComplete = true;
			int dungeonLevel = Mathf.Max(1, m_dungeon.Level);
			
			int goldReward = reward * (dungeonLevel * dungeonLevel);
			
			m_turnManager.ShowReward("Mission Complete!", string.Empty, "Congratulations, word of your deeds will spread!\n\nHead to the exit when ready.", new TownResources { Gold = goldReward }, null, 0,
				() => { if(CurrentMission == MissionType.KillCreature) m_turnManager.EndAdventure(AdventureResult.Completed); });
			
			Game.AddFame(goldReward * multiplier);
			GoogleAnalytics.LogEvent("questComplete", CurrentMission.ToString() + "_" + goldReward);
			QuestManager.MissionComplete(m_dungeon.WorldPosition);
			Game.QuestComplete();
		}
	}

	/// <summary>
	/// Whether a completion was recorded picks Completed over PartyExited.
	/// </summary>
	public void ExitDungeon(MonoBehaviour exitPoint) {
		m_turnManager.EndAdventure(m_missionComplete ? AdventureResult.Completed : AdventureResult.PartyExited);
	}

	public void FoundArtifact() {
		if(CurrentMission == MissionType.FindArtifact) {
			CompleteMission();
		}
	}

	/// <summary>
	/// Mission types not listed here, ClearMini included, give an empty string until completed.
	/// </summary>
	public string GetMissionText() {
		if(m_missionComplete) {
			return "Mission Completed";
		}
		if(CurrentMission == MissionType.FindArtifact) {
			return string.Format("Find the Artifact");
		}
		if(CurrentMission == MissionType.Clear) {
			return string.Format("{0} Monsters Left", Dungeon.Instance.GetMonsterCount());
		}
		if(CurrentMission == MissionType.KillCreature) {
			return string.Format("Find and Kill the Boss");
		}
		return string.Empty;
	}

	public static string GetMissionGoal(MissionType type) {
		switch(type) {
		case MissionType.Clear:
			return @"Destroy all monsters within.";
		case MissionType.KillCreature:
			return @"Destroy the evil within.";
		case MissionType.FindArtifact:
			return "Find the artifact.";
		default:
			return string.Empty;
		}
	}
}

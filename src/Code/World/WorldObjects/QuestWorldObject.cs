/*
 * A quest giver that cycles through states. HasMission turns into HasQuest when the player
 * accepts, then into Completed when QuestComplete reports success, then into Idle once the reward
 * is accepted. After a timed wait it returns to HasMission, and QuestFailed sends it straight back
 * to HasMission. Accepting spawns a dungeon whose distance and reward tier scale with party level,
 * and registers the quest with QuestManager. The reward is fixed at that moment and saved.
 * Description and the dialog buttons both depend on the state and on whether the dialog is open.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

public class QuestWorldObject : WorldObject
{
    private bool m_interacting = false;
    /// <summary>
    /// Turns left in Idle before a new mission is offered.
    /// </summary>
    private int m_questTimer;

    private QuestState m_state;
	/// <summary>
	/// Rolled when the mission is accepted, and granted only if the reward is accepted.
	/// </summary>
	private TownResources m_rewardResources;
	private List<Item> m_rewardItems;

    public QuestWorldObject()
    {
    }
    public QuestWorldObject(WorldObjectType type, Point pos)
        : base(type, pos)
    {
        m_state = QuestState.HasMission;
        m_rewardItems = new List<Item>();
    }

    public override bool WantInteraction(WorldParty party)
    {
        return true;
    }

    public override void BeginInteraction(WorldParty party)
    {
        base.BeginInteraction(party);

        WorldUI ui = GameObject.Find("WorldUI").GetComponent<WorldUI>();
        WorldObjectUI wui = UIManager.ShowDialog(ui.WorldObjectUI) as WorldObjectUI;
		wui.WorldObject = this;
        wui.OnChoice = (result) =>
            {
                // The flag is cleared before the reply is handled, so Description switches back to
                // the info texts.
                m_interacting = false;
                if (party != null) { HandleQuestReply(result); }
            };

        // Buttons appear only when a party is present and the state is HasMission or Completed;
        // otherwise the options and icons are null.
        bool showButtons = (party != null);
        wui.Options = GetMissionOptions(showButtons);
        wui.Icons = GetMissionIcons(showButtons);

        m_interacting = true;
    }

    public override string Description
    {
        get
        {
            return GetMissionText();
        }
    }

    private string GetMissionText()
    {
        WorldQuestType wqt = Type as WorldQuestType;
        switch (m_state)
        {
            // Any state without its own case shows the idle text.
            default:
            case QuestState.Idle:
                return wqt.TextIdle;

            case QuestState.HasMission:
                // The open dialog gets the full text, while the map shows the short info text.
                if (m_interacting)
                {
                    return wqt.TextHasMission;
                }
                else
                {
                    return wqt.TextHasMissionInfo;
                }

            case QuestState.HasQuest:
                return wqt.TextHasQuest;

            case QuestState.Completed:
                if (m_interacting)
                {
                    return wqt.TextReward + "\n\nDo you accept the reward?\n" + GameUIEx.GetTreasureDescription(m_rewardResources, m_rewardItems, 0);
                }
                else
                {
                    return wqt.TextRewardInfo;
                }
        }
    }

    private string[] GetMissionOptions(bool showButtons)
    {
        if (showButtons)
        {
            switch (m_state)
            {
                case QuestState.HasMission:
                    return new string[] { "Refuse", "Accept" };

                case QuestState.Completed:
                    return new string[] { "Refuse", "Accept" };
            }
        }

        return null;
    }
    private GameUI.IconTypes[] GetMissionIcons(bool showButtons)
    {
        if (showButtons)
        {
            switch (m_state)
            {
                case QuestState.HasMission:
                    return new GameUI.IconTypes[] { GameUI.IconTypes.Cancel, GameUI.IconTypes.Ok };

                case QuestState.Completed:
                    return new GameUI.IconTypes[] { GameUI.IconTypes.Cancel, GameUI.IconTypes.Ok };
            }
        }

        return null;
    }

    private void HandleQuestReply(string result)
    {
        WorldQuestType wqt = Type as WorldQuestType;

        if (m_state == QuestState.HasMission)
        {
            if ("Accept" == result)
            {
                m_state = QuestState.HasQuest;

                // For example, a summed living-member level of 10 gives ceil(2.5) = 3 and lIndex
                // 1. A world 100 wide gives sqrt(10) floored to 3, so the distance is 4 + 1 * 3 =
                // 7. With no living members, the level is 0 and lIndex is 0.
                float totalLevel = InteractingParty.Party.LivingMembers.Sum(c => c.Level);
                int level = Mathf.CeilToInt(totalLevel / 4.0f);
                int lIndex = Mathf.Clamp((level - 1) / 2, 0, 4);
                int distance = 4 + lIndex * Mathf.FloorToInt(Mathf.Sqrt((Game.World.Width / 10)));

                Point pos = Game.World.FindEmptyTile(Position, distance);
                DungeonWorldObject dungeon = Game.World.AddObject(WorldObject.CreateObject(wqt.DungeonType, pos)) as DungeonWorldObject;
                dungeon.Level = Mathf.Max(0, level);
                dungeon.DestroyOnExit = true;

                QuestManager.CreateQuest(QuestType.CreateQuest(wqt.QuestType, Position, pos));

                // lIndex is clamped to 0 through 4, so Contents needs an entry for each index
                // reached.
                m_rewardResources = wqt.Contents[lIndex];
                m_rewardItems = new List<Item>();
                m_rewardItems.Add(ItemGenerator.GenerateRandomItem(lIndex, 1.5f));
            }
        }
        else if (m_state == QuestState.Completed)
        {
            // MissionComplete runs on either reply. Only "Accept" grants the reward and moves the
            // state to Idle. "Refuse" leaves the state at Completed.
            QuestManager.MissionComplete(Position);
            if ("Accept" == result)
            {
                Game.World.Resources += m_rewardResources;
                Game.Inventory.AddRange(m_rewardItems);
                QuestComplete(null);
            }
        }
    }

    public override bool Interact()
    {
        WorldUI ui = GameObject.Find("WorldUI").GetComponent<WorldUI>();
        ui.enabled = !m_interacting;

        return !m_interacting;
    }

    /// <summary>
    /// Called from outside to move HasQuest to Completed, and from HandleQuestReply to move
    /// Completed to Idle. Other states are left as they are.
    /// </summary>
    public override void QuestComplete(Quest q)
    {
        switch (m_state)
        {
            case QuestState.HasQuest:
                m_state = QuestState.Completed;
                break;

            case QuestState.Completed:
                m_state = QuestState.Idle;
                // update icon
                Icon = 1;
                // Idles for 12 to 24 turns; the offer comes back once the timer drops below zero.
                m_questTimer = Random.Range(12, 25);
                break;
        }
    }

    public override void QuestFailed(Quest q)
    {
        // Any state returns to HasMission. The old reward stays until a new acceptance overwrites
        // it.
        m_state = QuestState.HasMission;
    }

    public override void NextTurn()
    {
        base.NextTurn();

        if (m_state == QuestState.Idle)
        {
            m_questTimer--;
            if (m_questTimer < 0)
            {
                m_state = QuestState.HasMission;
                Icon = 0;
            }
        }
    }

    /// <summary>
    /// Fields are read in WriteXml order; items are stored as strings through ItemGenerator.
    /// </summary>
    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
        m_state = reader.Read<QuestState>();
        m_questTimer  = reader.Read<int>();
        m_rewardResources = reader.Read<TownResources>();
		var items = reader.Read<List<string>>();
        m_rewardItems = items.ConvertAll<Item>(item => ItemGenerator.DeserializeItem(item));
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);
        writer.Write<QuestState>(m_state);
        writer.Write<int>(m_questTimer);
        writer.Write<TownResources>(m_rewardResources);
		var items = m_rewardItems.ConvertAll<string>(item => ItemGenerator.SerializeItem(item));
		writer.Write<List<string>>(items);
    }
}

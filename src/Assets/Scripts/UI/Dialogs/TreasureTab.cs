/*
 * Sells treasure hunts. Each entry in Costs gets a button that starts a multi-stage quest, and the
 * pricier the tier, the farther the waypoints can stray from this object. Start reads the world
 * object from the parent TabbedWorldUI and labels the buttons with the costs. OnGUI draws the
 * description and the button row. On a click, it deducts gold, builds and registers the quest, and
 * closes the parent UI.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class TreasureTab : BuildingTab
{
    void Start()
    {
        var worldTab = this.transform.parent.GetComponent<TabbedWorldUI>();
        m_worldObject = worldTab.WorldObject;

        m_buttons = new List<ButtonInfo>();
        foreach(var cost in Costs)
            m_buttons.Add(GameUI.CreateButtonInfo(cost.ToString(), string.Empty));
    }

    void OnGUI()
    {
        GameUI.Setup();

        GameUI.BeginGroup(TabRegion);

        GUI.TextArea(new Rect(GameUI.ButtonSpacing, GameUI.ButtonSpacing,
                TabRegion.width - GameUI.ButtonSpacing * 2, TabRegion.height - GameUI.ButtonSpacing * 2 - GameUI.ButtonHeight),
                Description);

        float w = m_buttons.Count * (GameUI.ButtonWidth + GameUI.ButtonSpacing);
        // Centres the button row. Buttons the player cannot afford are drawn disabled.
        float left = (TabRegion.width - w) * 0.5f;
        for (int i = 0; i < m_buttons.Count; ++i)
        {
            float y = TabRegion.height - GameUI.ButtonHeight - GameUI.ButtonSpacing;

            var option = Game.World.Resources.Gold >= Costs[i] ? default(GameUI.ButtonOptions)
                : GameUI.ButtonOptions.Disabled;

            if (GameUI.Button(left, y, m_buttons[i], option))
            {
                int tier = i + 1;
                // Tier n caps the distance factor at n squared. Integer Random.Range excludes its
                // maximum, so tier 3 picks a factor from 1 to 8.
                int DistanceFromCastle = tier * tier;
                DistanceFromCastle = UnityEngine.Random.Range(1, DistanceFromCastle);
                Game.World.Resources.Gold -= Costs[i];

                // Find several points on the map on the path to the treasure. Close to origin if cheap treasure,
                // far off if expensive. Make the path a little winding.

                Quest q = QuestType.CreateQuest(TreasureHuntQuest, m_worldObject.Position, m_worldObject.Position);
                MultiStageQuest hunt = q as MultiStageQuest;

                // Larger factors mean more waypoints and longer hops. A factor of 2 gives 5
                // stages, each searched within 4 plus 2 to 5, so 6 to 9 tiles.
                int points = 1 + DistanceFromCastle * 2;
                int maxDist = 4 + UnityEngine.Random.Range(DistanceFromCastle, 3 * DistanceFromCastle);

                Point origin = m_worldObject.Position;
                Point previous = origin;
                for (int j = 0; j < points; ++j)
                {
                    // Each search starts from the previous point, chaining the path outward. The
                    // last argument is false only for the final stage.
                    Point p = Game.World.FindEmptyTile(previous, maxDist, j + 1 < points);
                    Quest stage = QuestType.CreateQuest(GoToQuest, origin, p);

                    previous = p;
                    hunt.Stages.Add(stage);
                }

                QuestManager.CreateQuest(q);

                // Closes the parent UI once the quest is registered.
                this.transform.parent.GetComponent<TabbedWorldUI>().CloseUI();                
            }
            left += GameUI.ButtonWidth + GameUI.ButtonSpacing;
        }

        GameUI.EndGroup();
    }

    InteractiveWorldObject m_worldObject;
    WorldObjectType m_type;
    List<ButtonInfo> m_buttons;

    public QuestType TreasureHuntQuest;
    public QuestType GoToQuest;
    public string Description;
    public int[] Costs;
}

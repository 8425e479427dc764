/*
 * Dialog listing active quests as an expandable tree. Start builds a QuestEntry tree from
 * QuestManager's quests once, then flattens the visible part into Quests. Quests is the list the
 * GUI draws and the list that selection indexes into. Expanding or collapsing an entry rebuilds
 * only that flat list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class QuestManagerUI : UIDialog
{
    /// <summary>
    /// One node in the tree, where Level is its depth and sets its indentation.
    /// </summary>
    class QuestEntry
    {
        public Quest Quest;
        public int Level;
        public bool Expanded;
        public List<QuestEntry> Children;
    }

    public Rect ListRect;
    public Rect InfoRect;

    public HeaderColumn[] QuestColumns;
    
    ButtonInfo[] Buttons;

    /// <summary>
    /// Holds the roots of the full tree, while Quests holds the flattened rows currently shown.
    /// </summary>
    List<QuestEntry> QuestEntries;
    List<QuestEntry> Quests;

    int m_firstQuest;
    int m_selectedQuest;

    QuestEntry CreateQuestEntry( QuestEntry parent, Quest q)
    {
        QuestEntry entry = new QuestEntry();
        entry.Quest = q;
        entry.Level = parent == null ? 0 : parent.Level + 1;
        entry.Children = new List<QuestEntry>();

        if (q is MultiStageQuest)
        {
            MultiStageQuest msq = q as MultiStageQuest;
            // Only stages up to and including the current one are listed, so later stages stay
            // hidden.
            for (int i = 0; i <= msq.CurrentStage; i++)
            {
                entry.Children.Add(CreateQuestEntry(entry, msq.Stages[i]));
            }
        }
        else if (q is MultiPhaseQuest)
        {
            MultiPhaseQuest mpq = q as MultiPhaseQuest;
            foreach (Quest quest in mpq.Phases)
            {
                entry.Children.Add(CreateQuestEntry(entry, quest) );
            }
        }
        return entry;
    }

    void CreateQuestList()
    {
        QuestEntries = new List<QuestEntry>();

        foreach (Quest quest in QuestManager.Instance.Quests)
        {
            QuestEntries.Add(CreateQuestEntry(null, quest));
        }
    }

    /// <summary>
    /// Works depth-first: a parent is added before its children, and its children are added only
    /// while it is expanded. A HideInfo entry is skipped along with its whole subtree.
    /// </summary>
    void AddQuestEntry(List<QuestEntry> quests, QuestEntry entry )
    {
        if (entry.Quest.Type.HideInfo) return;

        quests.Add(entry);

        if (entry.Children.Count > 0 && entry.Expanded )
        {
            foreach (QuestEntry e in entry.Children)
            {
                AddQuestEntry(quests, e);
            }
        }
    }

    void UpdateQuestList()
    {
        Quests = new List<QuestEntry>();

        foreach (QuestEntry entry in QuestEntries)
        {
            AddQuestEntry(Quests, entry);
        }
    }

    private void Start()
    {
        Buttons = new ButtonInfo[]
        {
            GameUI.CreateButtonInfo("Ok", string.Empty, 
                GameUI.IconTypes.Ok,
                    KeyCode.Escape, KeyCode.Return )
        };
        // A value of -1 means no row is selected, which hides the info box.
        m_selectedQuest = -1;

        CreateQuestList();

        UpdateQuestList();
    }

    string QuestColumnFormatter(HeaderColumn column, QuestEntry quest)
    {

        if (column.Name == "Quest")
        {
            string padding = string.Empty;
            // Adds three spaces per level, so level 2 gives six spaces before the description.
            for (int i = 0; i < quest.Level; i++)
            {
                padding += "   ";
            }
            
            return padding + quest.Quest.Description;

            
        }
        else if (column.Name == "Open")
        {
            // Entries without children get no marker, and the others show a minus when expanded
            // and a plus when collapsed.
            if ( quest.Children.Count == 0 ) return string.Empty;

            if (quest.Expanded) return "-";
            return "+";
        }
        return string.Empty;
    }
    
    void OnGUI()
    {
        GameUI.Setup();

        GameUIEx.DrawList(GameUIEx.ListOptions.AutoHideScrollBar, ListRect, QuestColumns,
            QuestColumnFormatter, null , Quests,
            ref m_firstQuest, m_selectedQuest, 
            null,
            (questIndex) => { m_selectedQuest = questIndex; }, 
            quest => !quest.Quest.Completed,
            used =>
            {
                // After the rows are rebuilt, the same entry is selected again at its new index.
                if (used.Children.Count > 0)
                {
                    used.Expanded = !used.Expanded;
                    UpdateQuestList();
                    m_selectedQuest = Quests.IndexOf(used);
                }
            });

        // Shows the full Info text of the selected row.
        if (m_selectedQuest != -1)
            GUI.TextArea(InfoRect, Quests[m_selectedQuest].Quest.Info);

        // The single button sits just below the info area's right edge and closes the dialog,
        // calling OnDone first when it is set.
        if (GameUI.Button(InfoRect.xMax - GameUI.ButtonWidth - GameUI.ButtonSpacing,
            InfoRect.yMax + GameUI.ButtonSpacing, Buttons[Buttons.Length - 1], GameUI.ButtonOptions.Normal ))
        {
            if ( OnDone != null )
            {
                OnDone();

                Destroy(gameObject);

            }
            Destroy(gameObject);

            return;
        }
    }
}

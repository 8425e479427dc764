/*
 * Asset describing a quest: its goal, its text templates and its visibility flags. CreateQuest
 * builds the runtime quest class that matches the asset's subclass, and QuestTypes and FindType
 * map saved type names back to assets.
 */
using UnityEngine;
using System.Linq;

[System.Serializable]
public class QuestType : ScriptableObject
{
    public QuestGoal Goal;
    public string Description;
    public string Info;
    public bool HideLocation;
    public bool HideInfo;


    static QuestType[] s_questTypes;

    /// <summary>
    /// Each subclass is tested before falling back to a plain WorldQuest. A timed type also passes
    /// its TimeLimit in as the starting turn count.
    /// </summary>
    public static Quest CreateQuest(QuestType baseType, Point start, Point end)
    {
        if (baseType is MultiStageQuestType)
        {
            MultiStageQuestType mstype = baseType as MultiStageQuestType;
            return new MultiStageQuest(mstype, start, end);
        }

        if (baseType is MultiPhaseQuestType)
        {
            MultiPhaseQuestType mpqt = baseType as MultiPhaseQuestType;
            return new MultiPhaseQuest(mpqt, start, end);
        }

        if (baseType is TimedQuestType)
        {
            TimedQuestType tqt = baseType as TimedQuestType;
            return new TimedWorldQuest(tqt, start, end, tqt.TimeLimit);
        }

        return new WorldQuest(baseType, start, end);
    }

    public static QuestType[] QuestTypes()
    {
        if (null == s_questTypes)
        {
            // Loaded from the Resources Quests folder on the first call and cached for every later
            // call.
            s_questTypes = UnityEngine.Resources.LoadAll("Quests", typeof (QuestType)).ToList().ConvertAll(o => (QuestType) o).ToArray();
        }

        return s_questTypes;
    }

    public static QuestType FindType( string name )
    {
        // Matches the asset name written by Quest.WriteXml, and returns null when no asset has
        // that name.
        return System.Array.Find(QuestTypes(), q => q.name == name);
    }
}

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

    public static Quest CreateQuest(QuestType baseType, Point start, Point end)
    {
        if (baseType is MultiStageQuestType)
        {
            MultiStageQuestType mstype = baseType as MultiStageQuestType;
            MultiStageQuest msq = new MultiStageQuest(mstype, start, end);
            return msq;
        }

        if (baseType is MultiPhaseQuestType)
        {
            MultiPhaseQuestType mpqt = baseType as MultiPhaseQuestType;
            MultiPhaseQuest mpq = new MultiPhaseQuest(mpqt, start, end);
            return mpq;
        }

        if (baseType is TimedQuestType)
        {
            TimedQuestType tqt = baseType as TimedQuestType;
            TimedWorldQuest wq = new TimedWorldQuest(tqt, start, end, tqt.TimeLimit);
            return wq;
        }

        WorldQuest q = new WorldQuest(baseType, start, end);

        return q;
    }

    public static QuestType[] QuestTypes()
    {
        if (null == s_questTypes)
        {
            QuestType[] questTypes = UnityEngine.Resources.LoadAll("Quests", typeof (QuestType)).ToList().ConvertAll(o => (QuestType) o).ToArray();
            s_questTypes = questTypes;
        }

        return s_questTypes;
    }

    public static QuestType FindType( string name )
    {
        return System.Array.Find(QuestTypes(), q => q.name == name);
    }
}

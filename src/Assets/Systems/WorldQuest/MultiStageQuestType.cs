/*
 * Quest asset whose Stages run in order as one quest.
 */
using System;
using UnityEngine;

[System.Serializable]
public class MultiStageQuestType : QuestType
{
    public QuestType[] Stages;
}

/*
 * Quest asset whose quests fail after TimeLimit turns.
 */
using System;
using UnityEngine;

[System.Serializable]
public class TimedQuestType : QuestType
{
    public int TimeLimit;
}

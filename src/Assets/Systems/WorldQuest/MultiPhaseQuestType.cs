/*
 * Quest asset with parallel phases, where CompleteAny ends it after any phase finishes.
 */
using System;
using UnityEngine;

[System.Serializable]
public class MultiPhaseQuestType : QuestType
{
    public bool CompleteAny;
    public QuestType[] Phases;

}

/*
 * Trainer world object type: the skills on offer with their costs, and the trainer's UI.
 */
using UnityEngine;
using System.Collections.Generic;

public class WorldTrainerType : WorldObjectType
{
    public List<TrainerSkill> Skills;
    public Transform TrainerUI;
}

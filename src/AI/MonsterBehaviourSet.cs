/*
 * Holds a monster's behaviour list and an optional base set. AllBehaviours yields the base chain's
 * behaviours first, recursively, and then this set's own.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MonsterBehaviourSet : ScriptableObject
{
    public MonsterBehaviourSet BaseBehaviour;
    public List<MonsterBehaviour> Behaviours;

    public IEnumerable<MonsterBehaviour> AllBehaviours
    {
        get
        {
            // Concat base behaviours with own behaviours
            if (BaseBehaviour != null)
                return BaseBehaviour.AllBehaviours.Concat(Behaviours);

            return Behaviours;
        }
    }
}

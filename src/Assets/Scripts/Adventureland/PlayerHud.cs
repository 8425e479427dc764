using System;
using UnityEngine;

public class PlayerHud : MonoBehaviour
{
    public Action<Creature> OnPlayerSelected;
    public Func<Creature, bool> CanPlayerSelect;
    public Action OnSelectionCancel;
    public Action OnDone;

    public Party Party { get; set; }
    public PlayerHudMode Mode { get; set; }
}

/*
 * A world event that runs once. On the first NextTurn while it is New, it adds a view point with
 * its position and message to the WorldUI component on the object named WorldUI, then marks itself
 * Handled.
 */
using UnityEngine;

public class NotificationWorldEvent : WorldEvent
{
    public NotificationWorldEvent()
    {
    }

    public NotificationWorldEvent(Point position, WorldEventType type) : base(position, type, null)
    {
    }

    public NotificationWorldEvent(Point position, WorldEventType type, string message) : base(position, type, message)
    {
    }

    public override void NextTurn()
    {
        if (State == WorldEventState.New)
        {
            GameObject.Find("WorldUI").GetComponent<WorldUI>().AddViewPoint(Position, Message);
            State = WorldEventState.Handled;
        }
    }
}

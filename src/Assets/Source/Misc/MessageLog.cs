/*
 * A global message log and status line. Messages build up with a colour, white by default, until
 * ClearMessages. Each is also written to standard output with a [Message] prefix. Status holds a
 * single line and is empty when cleared.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class MessageLog
{
    public struct Message
    {
        public string Text;
        public Color Color;
    }

    public static readonly List<Message> Messages = new List<Message>();

    public static string Status { get; private set; } = string.Empty;

    public static void AddMessage(string message)
    {
        AddMessage(message, Color.white);
    }

    public static void AddMessage(string message, Color color)
    {
        Messages.Add(new Message { Text = message, Color = color });
        Console.WriteLine("[Message] " + message);
    }

    public static void ClearMessages()
    {
        Messages.Clear();
    }

    public static void SetStatus(string status)
    {
        Status = status;
    }

    public static void ClearStatus()
    {
        Status = string.Empty;
    }
}

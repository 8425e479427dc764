using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

// The start: plays the part of Unity's player and of the main menu, then runs the steps given on the command line.
public static class Program
{
    const string Usage = "usage: dotnet run --project player -- (new | load SLOT) [frames N | click X Y | key NAME]...";

    public static int Main(string[] args)
    {
        int slot = 0;
        int i = args.Length > 0 && args[0] == "new" ? 1 : args.Length > 1 && args[0] == "load" && int.TryParse(args[1], out slot) ? 2 : -1;
        List<Action> steps = new List<Action>();
        while (i > 0 && i < args.Length)
        {
            int frames;
            float x, y;
            KeyCode key;
            if (args[i] == "frames" && i + 1 < args.Length && int.TryParse(args[i + 1], out frames) && frames >= 0)
            {
                steps.Add(() => Engine.Run(frames));
                i += 2;
            }
            else if (args[i] == "click" && i + 2 < args.Length && TryParse(args[i + 1], out x) && TryParse(args[i + 2], out y))
            {
                steps.Add(() => Engine.Click(x, y));
                i += 3;
            }
            else if (args[i] == "key" && i + 1 < args.Length && Enum.TryParse(args[i + 1], true, out key) && Enum.IsDefined(key))
            {
                steps.Add(() => Engine.PressKey(key));
                i += 2;
            }
            else
            {
                i = -1;
            }
        }
        if (i < 0)
        {
            Console.Error.WriteLine(Usage);
            return 1;
        }

        SceneBuilder.Build();
        // What the main menu would do; like any exception thrown from a script, a failure is logged and play goes on.
        try
        {
            if (args[0] == "new")
            {
                FlowController.Instance.NewGame();
            }
            else
            {
                FlowController.Instance.LoadGame = true;
                FlowController.Instance.SaveSlot = slot;
                FlowController.Instance.StartGame();
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
        foreach (Action step in steps)
        {
            step();
        }
        return 0;
    }

    static bool TryParse(string s, out float value)
    {
        return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }
}

/*
 * Shows title, text and options on each GUI pass; once ShowDialog returns a choice, OnChoice gets
 * it and the dialog destroys itself.
 */
using System;
using UnityEngine;

public class AdventureDialogUI : UIDialog
{
    public Action<string> OnChoice;

    public string Title { get; set; }
    public string Text { get; set; }
    public string[] Options { get; set; } = new string[0];

    void OnGUI()
    {
        GameUI.Setup();
        string choice = GameUI.ShowDialog(Title, Text, Options);
        if (choice != null)
        {
            if (OnChoice != null)
                OnChoice(choice);
            Destroy(gameObject);
        }
    }
}

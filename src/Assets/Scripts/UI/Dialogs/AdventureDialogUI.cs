using System;

public class AdventureDialogUI : UIDialog
{
    public Action<string> OnChoice;

    public string Title { get; set; }
    public string Text { get; set; }
}

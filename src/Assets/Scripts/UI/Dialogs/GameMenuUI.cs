using System;

public class GameMenuUI : UIDialog
{
    public Action OnLoad;
}

public class LevelUpDialogUI : UIDialog
{
    public Character Character { get; set; }
}

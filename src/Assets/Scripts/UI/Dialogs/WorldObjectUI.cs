/*
 * Dialog that shows a world object's icon, name and description with one of three button layouts.
 * It reports the pick through OnChoice and then destroys its own GameObject. When OnCustomOptions
 * is set, it takes over the button area and a true result counts as choosing "Ok". With no
 * Options, a single Ok button is shown. Otherwise there is one button per option, using an icon
 * wherever Icons has a valid entry.
 */
using System;
using UnityEngine;

public class WorldObjectUI : UIDialog
{
    /// <summary>
    /// Receives the chosen option text, or "Ok" for the single-button and custom layouts.
    /// </summary>
    public Action<string> OnChoice;
    /// <summary>
    /// Given the dialog rect; returning true closes the dialog as an Ok choice.
    /// </summary>
    public Func<Rect, bool> OnCustomOptions;
    public AnimatedTextureAtlas WorldObjectTexture;
    public WorldObject WorldObject;
    public bool ShowIcon = true;

    public string[] Options { get; set; }
    public bool[] OptionsEnabled { get; set; }
    public GameUI.IconTypes[] Icons { get; set; }

    void OnGUI()
    {
        GameUI.Setup();

        Rect r = GameUI.CenterRect(280, 220);

        // draw a background
        GUI.Box(r, string.Empty);

        // display the tex and label
        if (ShowIcon)
        {            
            GameUI.DrawTextureScale(WorldObjectTexture, WorldObjectTexture.Animations[WorldObject.Type.IconAnimations[0]].Frames[0], r.x + GameUI.ButtonSpacing, r.y + GameUI.ButtonSpacing, 2f);
        }
        GameUI.Label(new Rect(r.x + 64 + 8, r.y + 8, 200, 20), WorldObject.Name);

        // description
        GUI.TextArea(new Rect(r.x + 4, r.y + 48, r.width - 8,
            r.height - GameUI.ButtonHeight - 48 - GameUI.ButtonSpacing * 2), WorldObject.Description);

        // switch on custom first
        if (OnCustomOptions != null)
        {
            if (OnCustomOptions(r))
            {
                if (OnChoice != null)
                    OnChoice("Ok");
                Destroy(gameObject);
            }
        }
        else if (Options == null)
        {
            if (GameUI.Button(r.x + r.width - GameUI.ButtonSpacing - GameUI.ButtonWidth, r.y + r.height - GameUI.ButtonSpacing - GameUI.ButtonHeight, GameUI.IconTypes.Ok))
            {
                if (OnChoice != null)
                    OnChoice("Ok");
                Destroy(gameObject);
            }
        }
        else
        {
            // Spreads the buttons so the first sits at the left margin and the last ends at the
            // right margin. If ButtonSpacing were 8 and ButtonWidth 64, three options in 280 give
            // a step of (280-16-64)/2 = 100. That places buttons at 8, 108 and 208, with the last
            // ending at 272.
            float width = (r.width - GameUI.ButtonSpacing * 2 - GameUI.ButtonWidth) / (Options.Length - 1);
            float x = r.x + GameUI.ButtonSpacing;
            float y = r.y + r.height - GameUI.ButtonSpacing - GameUI.ButtonHeight;
            for (int i = 0; i < Options.Length; ++i)
            {
                bool clicked = false;
                // A null OptionsEnabled enables every option; otherwise it is indexed in step with
                // Options.
                bool enabled = OptionsEnabled == null ? true : OptionsEnabled[i];

                if (Icons != null && Icons[i] != GameUI.IconTypes.Invalid)
                    clicked = GameUI.Button(x, y, Icons[i], enabled);
                else
                    clicked = GameUI.Button(x, y, Options[i], enabled);

                if (clicked)
                {
                    if (OnChoice != null)
                        OnChoice(Options[i]);
                    // Returns right after destroying, so no further buttons are drawn or clicked
                    // this frame.
                    Destroy(gameObject);
                    return;
                }
                x += width;
            }
        }
    }
}

/*
 * Provides a generic scrolling selection menu, drawn on each OnGUI call through GameUIEx.DrawList.
 * Subclasses fill m_items and override formatting, icons, column clicks and CanSelect. Using a
 * selectable item raises OnUsed, and the cancel button raises OnCancel.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleMenuUI<T> : MonoBehaviour
{
    public Rect SelectionWindow;
    public bool HideCancelButton = false;
    public Vector2 CancelLocation;
    public HeaderColumn[] Columns;
    public Creature Executor;

    public event System.Action<T> OnUsed;

    public event System.Action OnCancel;

    /// <summary>
    /// Passed by ref so that DrawList can scroll the list.
    /// </summary>
    private int m_firstItem = 0;
    /// <summary>
    /// -1 means nothing is highlighted; subclasses check SelectedItem against -1 before indexing
    /// m_items.
    /// </summary>
    private int m_selectedItem = -1;
    protected int SelectedItem { get { return m_selectedItem; } }

    protected List<T> m_items;

    protected void Start()
    {
        m_firstItem = 0;
        m_selectedItem = -1;
    }

    protected virtual string FormatColumn(HeaderColumn column, T item)
    {
        return string.Empty;
    }

    protected virtual TextureAtlasEntry GetIcon(HeaderColumn column, T item)
    {
        return null;
    }

    protected virtual void OnColumnSelected(HeaderColumn column)
    {
    }

    protected virtual bool CanSelect(T item)
    {
        // The base returns false, so no item can be used unless a subclass overrides this.
        return false;
    }

    protected virtual void OnGUI()
    {
        GameUI.Setup();

        GameUIEx.DrawList(
            GameUIEx.ListOptions.Default, SelectionWindow, Columns,
            this.FormatColumn, this.GetIcon,
            m_items, ref m_firstItem, m_selectedItem,
            this.OnColumnSelected,
            (int item) => { m_selectedItem = item; },
            this.CanSelect,
            (T item) => { OnUsed(item); });

        // The button sits one button width left of CancelLocation and one spacing below it.
        if (!HideCancelButton && GameUI.Button(CancelLocation.x - GameUI.ButtonWidth, CancelLocation.y + GameUI.ButtonSpacing, GameUI.IconTypes.Cancel))
            OnCancel();
    }
}

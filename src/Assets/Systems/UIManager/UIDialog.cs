/*
 * Base for dialogs stacked by UIManager; destroying one removes it from the stack.
 */
using System;
using UnityEngine;

public class UIDialog : MonoBehaviour
{
    public System.Action OnDone;
    public System.Action OnCancel;

    public bool dialogEnabled = true;

    void Awake()
    {
    }

    void Start()
    {
    }

    void OnDestroy()
    {
        UIManager.DestroyDialog( this);
    }

    void Update()
    {
        
    }

    void OnGUI()
    {
    }
}

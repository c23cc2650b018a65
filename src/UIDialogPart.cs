using System;
using UnityEngine;

/// <summary> A part of the dialog window that shows one piece of its data </summary>
public abstract class UIDialogPart : MonoBehaviour
{
    public abstract void Init(UIDialog _owner, UIDialog.Data _data, ref Action _onClosed);
}

/*
 * Inspector attribute carrying a label, a window type and a popup size in width and height.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.All)]
public class PopupWindowAttribute : PropertyAttribute
{
  public string Label;
  public readonly Type WindowType;
  public Vector2 Size;

  public PopupWindowAttribute(string _label, Type _windowType, float _width, float _height)
  {
    // The stored label gets three leading spaces.
    Label = "   " + _label;
    WindowType = _windowType;
    Size = new Vector2(_width, _height);
  }
}

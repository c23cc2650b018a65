using UnityEngine;

/// <summary> Marks a string field that holds a key of the localisation tables (Language.Get) </summary>
public class LocaleTagAttribute : PropertyAttribute
{
}

/*
 * Empty Unity property attribute that only marks the serialized fields it tags.
 */
using UnityEngine;

public class EnumFlags : PropertyAttribute
{
}

/*
 * Empty Unity PropertyAttribute that marks a serialized field and carries no data of its own.
 */
using UnityEngine;

public class LanguageCodeFilterAttribute : PropertyAttribute
{
}

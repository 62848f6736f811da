/*
 * Declares a PropertyAttribute with no fields, so applying it only marks a serialized field.
 */
using UnityEngine;

public class ReadOnlyListAttribute : PropertyAttribute
{
}

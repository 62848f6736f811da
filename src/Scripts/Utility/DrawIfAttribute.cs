/*
 * Holds the data for a conditional inspector field: the name of another field, the value it is
 * compared against, the comparison and the disabling mode. The attribute does no drawing itself.
 * AllowMultiple lets one field carry several conditions.
 */
using System;
using UnityEngine;

/// <summary>
/// Draws the field in the inspector only when the compared field holds the given value.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true, AllowMultiple = true)]
public class DrawIfAttribute : PropertyAttribute
{
    public enum DisablingType
    {
        /// <summary>
        /// DontDraw is the only mode, and the constructor defaults to it.
        /// </summary>
        DontDraw
    }

    public enum ComparisonType
    {
        Equals,
        NotEqual
    }

    public string ComparedPropertyName { get; private set; }
    public object ComparedValue { get; private set; }
    public DisablingType DisablingMode { get; private set; }
    public ComparisonType Comparison { get; private set; }

    /// <summary>
    /// ComparedValue is typed object so any constant can be passed in the attribute usage. The
    /// comparison defaults to Equals.
    /// </summary>
    public DrawIfAttribute(string comparedPropertyName, object comparedValue, DisablingType disablingType = DisablingType.DontDraw, ComparisonType comparisonType = ComparisonType.Equals)
    {
        ComparedPropertyName = comparedPropertyName;
        ComparedValue = comparedValue;
        DisablingMode = disablingType;
        Comparison = comparisonType;
    }
}

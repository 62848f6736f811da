using System;
using UnityEngine;

/// <summary>
/// Draws the field in the inspector only when the compared field holds one of the given values.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true, AllowMultiple = true)]
public class DrawIfMultiAttribute : PropertyAttribute
{
    public string ComparedPropertyName { get; private set; }
    public object[] ComparedValues { get; private set; }

    public DrawIfMultiAttribute(string comparedPropertyName, params object[] comparedValues)
    {
        ComparedPropertyName = comparedPropertyName;
        ComparedValues = comparedValues;
    }
}

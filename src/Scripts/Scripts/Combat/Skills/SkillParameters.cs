/*
 * Serializable scaling data made of a base value and a list of stat scalings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[Serializable]
public class SkillScaling
{
    public float BaseValue;
    public List<StatScaling> Scalings;
}

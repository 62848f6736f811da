/*
 * Declares a stat bar that holds a value label, animation references and a stored stat with its
 * value, and a view that keeps a list of bars and takes a Monster.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class BaseStatBar : MonoBehaviour
{
    public TextMeshPro Value;
    public string AnimationName;
    public SpriteAnim SpriteAnim;
    public AnimationClip BarFillAnim;
    private float value;
    private EBaseStat stat;

    public void SetValue(EBaseStat stat, float value)
    {
    }

    private void Update()
    {
    }
}

public class BaseStatsView : MonoBehaviour
{
    public List<BaseStatBar> Stats;

    public void SetMonster(Monster monster)
    {
    }
}

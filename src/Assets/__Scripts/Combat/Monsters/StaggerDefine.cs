/*
 * Tracks a monster's poise as hits remaining before it is staggered, with a separate value for
 * combat previews. During a preview, reads and writes go to PreviewPoise only, so simulated hits
 * never change the real poise. Outside a preview, every write updates both values.
 */
using System;
using UnityEngine;

[Serializable]
public class StaggerDefine
{
	public int MaxHits { get; private set; }

	public int PreviewPoise { get; set; }

	/// <summary>
	/// The setter always writes the preview copy, so a real change also resets the preview to
	/// match.
	/// </summary>
	public int CurrentPoise
	{
		get
		{
			return (!CombatStateManager.Instance.IsPreview) ? this.currentPoise : this.PreviewPoise;
		}
		private set
		{
			this.PreviewPoise = value;
			if (!CombatStateManager.Instance.IsPreview)
			{
				this.currentPoise = value;
			}
		}
	}

	public void Init(int hits)
	{
		this.MaxHits = hits;
		this.CurrentPoise = hits;
		this.PreviewPoise = hits;
	}

	/// <summary>
	/// Each hit removes one point plus additionalStagger. With poise 3 and additionalStagger 1 it
	/// drops to 1. When canStagger is false it cannot go below 1, so that hit can never bring it to
	/// 0.
	/// </summary>
	public void TakeHit(int additionalStagger, bool canStagger = true)
	{
		if (canStagger)
		{
			this.CurrentPoise = Mathf.Max(0, this.CurrentPoise - 1 - additionalStagger);
		}
		else
		{
			this.CurrentPoise = Mathf.Max(1, this.CurrentPoise - 1 - additionalStagger);
		}
	}

	/// <summary>
	/// Hits is a separate float field that mirrors max here.
	/// </summary>
	public void SetHits(int max, int remaining)
	{
		this.Hits = max;
		this.MaxHits = max;
		this.CurrentPoise = remaining;
		this.PreviewPoise = remaining;
	}

	/// <summary>
	/// A matching element, an Any stagger element, or a Wild attacker all count as effective.
	/// </summary>
	public bool IsElementEffective(EElement otherElement)
	{
		return otherElement == this.Element || this.Element == EElement.Any || otherElement == EElement.Wild;
	}

	public EElement Element;

	public float Hits;

	private int currentPoise;
}

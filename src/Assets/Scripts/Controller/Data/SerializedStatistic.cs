/*
 * Stores one statistic by type number, with a flag plus room for a single value or an int-keyed
 * dictionary.
 */
using System;
using UnityEngine;

[Serializable]
public class SerializableStatistic
{
	[SerializeField] public int StatisticType;
	[SerializeField] public bool IsSingleIntStat;
	[SerializeField] public SerializableDictionary<int, int> IntDictionary;
	[SerializeField] public int SingleStat;
}

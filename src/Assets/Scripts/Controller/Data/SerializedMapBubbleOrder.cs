/*
 * Stores one stage of an ordering as a list of bubble IDs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SerializableMapBubbleOrderStage
{
	[SerializeField] public List<int> BubbleIDs;
}

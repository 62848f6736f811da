/*
 * Declares an empty passive effect that only inherits PassiveEffect behaviour.
 */
using UnityEngine;

public class PassiveSyncRandom : PassiveEffect
{
}

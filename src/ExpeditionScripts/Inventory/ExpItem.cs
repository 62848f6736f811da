/*
 * Marker item that adds nothing to BaseItem; BaseItemInstance tests for it by type to give its Exp
 * info text.
 */
using UnityEngine;

public class ExpItem : BaseItem { }

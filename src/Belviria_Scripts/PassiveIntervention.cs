/*
 * Passive effect that only gives subclasses the protected name string "InterventionTurn".
 */
using UnityEngine;

public class PassiveIntervention : PassiveEffect
{
	protected string VariableName { get { return "InterventionTurn"; } }
}

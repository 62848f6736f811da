/*
 * Posts a Wwise event on this GameObject after setting a Wwise switch picked from the area
 * ExplorationController reports. Start posts it automatically when playOnStart is true, and Play
 * can be called with any event.
 */
using AK.Wwise;
using UnityEngine;
using UnityEngine.Serialization;

public class WwiseSFX_SwitchOnArea : MonoBehaviour
{
	[SerializeField]
	[FormerlySerializedAs("wwiseEvent")]
	internal AK.Wwise.Event wwiseEvent;
	[SerializeField]
	internal bool playOnStart = true;

	[Space(10)]
	[SerializeField]
	private Switch PilgrimsRest_Switch;
	[SerializeField]
	private Switch PilgrimagePath_Switch;
	[SerializeField]
	private Switch ForbiddenFortress_Switch;
	[SerializeField]
	private Switch GardenDistrict_Switch;
	[SerializeField]
	private Switch UndergroundCistern_Switch;
	[SerializeField]
	private Switch AlchemicalWoods_Switch;
	[SerializeField]
	private Switch ForgeDistrict_Switch;

	protected virtual void Start()
	{
		if (playOnStart)
		{

			Play(wwiseEvent);
		}
	}
	public void Play(AK.Wwise.Event wwiseEvent)
	{
		// An event that fails IsValid is logged and not posted, and no switch is set.
		if (!wwiseEvent.IsValid())
		{
			Debug.Log(gameObject.name + " has no Start Event assigned to it");
			return;
		}

		// The switch is set before Post so the event starts with the current area's value.
		SwitchOnArea();
        wwiseEvent.Post(gameObject);
	}

	private void SwitchOnArea()
	{
		switch (ExplorationController.Instance.CurrentArea)
		{
			case EArea.PilgrimsRest:
				PilgrimsRest_Switch.SetValue(gameObject);
				break;
			case EArea.PilgrimagePath:
				PilgrimagePath_Switch.SetValue(gameObject);
				break;
			case EArea.ForbiddenFortress:
				ForbiddenFortress_Switch.SetValue(gameObject);
				break;
			case EArea.GardenDistrict:
				GardenDistrict_Switch.SetValue(gameObject);
				break;
			// Areas without a case set no switch before posting.
			default:
				break;
		}
	}
}

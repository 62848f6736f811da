/*
 * Plays Chernobog's combat sounds. Each public method posts one inspector-assigned Wwise event
 * through the inherited PostWwiseEvent, and the events are grouped by attack: Corrupted Aether,
 * Cast, Grasp and Transformation. Only the cast wind-up reads the inherited monster reference,
 * which it uses to choose between two variants. Nothing here enforces an order between the
 * methods, so each one posts on its own.
 */
using AK.Wwise;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.U2D;

public class WwiseCombatAnimationsSFX_Chernobog : Wwise_StandardAttacks
{
    [Space]
    [Header("Corrupted Aether Events")]

    public AK.Wwise.Event corruptAether_ChargeArmEvent;
    public AK.Wwise.Event corruptAether_ChargeJumpEvent;
    public AK.Wwise.Event corruptAether_AttackEvent;
    public AK.Wwise.Event corruptAether_RetreatEvent;

    [Space]
    [Header("Cast")]
    public AK.Wwise.Event Cast_WindUpEventNoWings;
    public AK.Wwise.Event Cast_WindUpEvent;
    public AK.Wwise.Event Cast_WingsSpreadEvent;
    public AK.Wwise.Event Cast_ScreechEvent;

    [Space]
    [Header("Grasp")]
    public AK.Wwise.Event Grasp_ChargeEvent;
    public AK.Wwise.Event Grasp_CastEvent;
    public AK.Wwise.Event Grasp_RetreatEvent;

    [Space]
    [Header("Transformation")]
    public AK.Wwise.Event Transform_SlamEvent;
    public AK.Wwise.Event Transform_WingsGrowEvent;
    public AK.Wwise.Event Transform_WindUpEvent;
    public AK.Wwise.Event Transform_WingsSpreadEvent;
    public AK.Wwise.Event Transform_ScreechEvent;

    public void PlayCorruptedChargeArmSFX()
    {
        PostWwiseEvent(corruptAether_ChargeArmEvent);
    }

    public void PlayCorruptedChargeJumpSFX()
    {
        PostWwiseEvent(corruptAether_ChargeJumpEvent);
    }

    public void PlayCorruptedAttackSFX()
    {
        PostWwiseEvent(corruptAether_AttackEvent);
    }

    public void PlayCorruptedRetreatSFX()
    {
        PostWwiseEvent(corruptAether_RetreatEvent);
    }

    public void PlayCastWindUpSFX()
    {
        // The inherited monster field is cast to Chernobog, so this component has to belong to a
        // Chernobog or the cast throws. For example, IsTransformed true posts Cast_WindUpEvent and
        // false posts Cast_WindUpEventNoWings.
        if (((Chernobog)monster).IsTransformed)
            PostWwiseEvent(Cast_WindUpEvent);
        else
            PostWwiseEvent(Cast_WindUpEventNoWings);
    }

    public void PlayCastWingsSpreadSFX()
    {
        PostWwiseEvent(Cast_WingsSpreadEvent);
    }

    public void PlayCastScreechSFX()
    {
        PostWwiseEvent(Cast_ScreechEvent);
    }

    public void PlayGraspChargeSFX()
    {
        PostWwiseEvent(Grasp_ChargeEvent);
    }

    public void PlayGraspCastSFX()
    {
        PostWwiseEvent(Grasp_CastEvent);
    }

    public void PlayGraspRetreatSFX()
    {
        PostWwiseEvent(Grasp_RetreatEvent);
    }

    public void PlayTransformSlamSFX()
    {
        PostWwiseEvent(Transform_SlamEvent);
    }

    public void PlayTransformWingsGrowSFX()
    {
        PostWwiseEvent(Transform_WingsGrowEvent);
    }

    public void PlayTransformWindUpSFX()
    {
        PostWwiseEvent(Transform_WindUpEvent);
    }

    public void PlayTransformWingsSpreadSFX()
    {
        PostWwiseEvent(Transform_WingsSpreadEvent);
    }

    public void PlayTransformScreechSFX()
    {
        PostWwiseEvent(Transform_ScreechEvent);
    }
}

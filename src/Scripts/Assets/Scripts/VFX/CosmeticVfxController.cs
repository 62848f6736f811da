/*
 * Singleton that spawns cosmetic combat effects from prefab references. PlayEffect skips all
 * spawning during combat previews and routes the Type through InstantiateEffect to a spawn method
 * that positions, flips or recolours the instance. PlayEffect then calls Play on whatever comes
 * back. Screen-damage effects play inside their own spawn method and return null, and each new one
 * replaces the previous overlay. The element overload spawns the aether purge effect under one
 * element display of the player's or the enemy's aether HUD. StopAnimations adds a flash and an
 * extra effect to hits and suppresses turn-start effects.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class CosmeticVfxController : MonoBehaviour
{
    #region Effect References

    [FormerlySerializedAs("JumpFX")] public CosmeticVfxAnimator JumpFx;
    [FormerlySerializedAs("HitFX")] public CosmeticVfxAnimator HitFx;
    [FormerlySerializedAs("ShieldHitFX")] public CosmeticVfxAnimator ShieldHitFx;
    [FormerlySerializedAs("enemyTurnStartFx")] public CosmeticVfxAnimator EnemyTurnStartFx;
    [FormerlySerializedAs("playerTurnStartFx")] public CosmeticVfxAnimator PlayerTurnStartFx;
    [FormerlySerializedAs("LandFX")] public CosmeticVfxAnimator LandingFx;
    [FormerlySerializedAs("ScreenDamage")] public CosmeticVfxAnimator ScreenDamageFx;
    [FormerlySerializedAs("ShieldScreenDamage")] public CosmeticVfxAnimator ShieldScreenDamageFx;
    [FormerlySerializedAs("ScreenFlash")] public CosmeticVfxAnimator ScreenFlashFx;
    [FormerlySerializedAs("DummyStraw")] public CosmeticVfxAnimator DummyStrawFx;
    [FormerlySerializedAs("PoiseBreak")] public CosmeticVfxAnimator PoiseBreakFx;
    public CosmeticVfxAnimator AetherPurgeFx;

    [FormerlySerializedAs("CriticalHit")] public CosmeticVfxAnimator CriticalHitFx;
    public CosmeticVfxAnimator ActionInterruptedFx;

    #endregion

    CosmeticVfxAnimator screenShakeInstance;
    /// <summary>
    /// Shared by both screen-damage methods so only one overlay exists at a time.
    /// </summary>
    CosmeticVfxAnimator screenDamageInstance;
    public bool StopAnimations { get; set; }
    public static CosmeticVfxController Instance { get; set; }

    private void Awake()
    {
        // A second controller destroys its whole GameObject and leaves the first instance in
        // place.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
    }

    public void PlayEffect(Monster targetMonster, Type effectType)
    {
        // Previews simulate combat, so nothing is spawned.
        if (CombatStateManager.Instance.IsPreview) { return; }
        
        var effectInstance = InstantiateEffect(targetMonster, effectType);
        if (effectInstance == null)
        {
            return;
        }
        effectInstance.Play();
    }

    private CosmeticVfxAnimator InstantiateEffect(Monster targetMonster, Type effectType)
    {
        switch (effectType)
        {
            case Type.Jump:
                return InstantiateJumpEffect(targetMonster);
            // Critical hits share the hit path; the flag only chooses the prefab.
            case Type.Hit or Type.CriticalHit:
                return InstantiateHitEffect(targetMonster, effectType == Type.CriticalHit);
            case Type.EnemyTurn or Type.PlayerTurn:
                return InstantiateTurnStartEffect(targetMonster, effectType == Type.EnemyTurn);
            case Type.Landing:
                return InstantiateLandingVfx(targetMonster);
            case Type.ShieldHit:
                return InstantiateShieldHit(targetMonster);
            case Type.PoiseBreak:
                return InstantiatePoiseBreak(targetMonster);
            case Type.ActionInterrupted:
                return InstantiateActionInterrupted(targetMonster);
            // The screen cases play their instance themselves and fall through to return null, so
            // PlayEffect does not play them twice. ScreenFlash, AetherPurge and any other value
            // spawn nothing here.
            case Type.ScreenDamage:
                InstantiateScreenDamage(targetMonster);
                break;
            case Type.ShieldScreenDamage:
                InstantiateScreenShield(targetMonster);
                break;
            default:
                break;
        }
        return null;
    }

    CosmeticVfxAnimator InstantiateJumpEffect(Monster targetMonster)
    {
        var vfxInstance = Instantiate(JumpFx, targetMonster.transform.position, Quaternion.identity);
        // A MonsterDirection of -1 mirrors the effect, but only when the prefab has a
        // SpriteRenderer.
        if (targetMonster.MonsterDirection == -1 && vfxInstance.GetComponent<SpriteRenderer>() != null)
        {
            vfxInstance.GetComponent<SpriteRenderer>().flipX = true;
        }
        return vfxInstance;
    }

    CosmeticVfxAnimator InstantiateHitEffect(Monster targetMonster, bool isCritical)
    {
        // When StopAnimations is set, a hit also plays a screen flash at the origin and
        // DummyStrawFx 20 units to the right of the target.
        if (StopAnimations)
        {
            Instantiate(ScreenFlashFx, new Vector3(0, 0, 0), Quaternion.identity).Play();
            screenShakeInstance = Instantiate(DummyStrawFx,
                targetMonster.transform.position + new Vector3(20, 0, 0), Quaternion.identity);
            screenShakeInstance.Play();
        }

        var vfxInstance =
            Instantiate(isCritical ? CriticalHitFx : HitFx,
                targetMonster.transform.position + targetMonster.GetBottomOffset() / 2, Quaternion.identity);
        if (targetMonster.MonsterDirection == -1 && vfxInstance.GetComponent<SpriteRenderer>() != null)
        {
            vfxInstance.GetComponent<SpriteRenderer>().flipX = true;
        }
        return vfxInstance;
    }

    CosmeticVfxAnimator InstantiateTurnStartEffect(Monster targetMonster, bool isEnemy)
    {
        // Returning null makes PlayEffect play nothing.
        if (StopAnimations)
        {
            return null;
        }

        var targetPosition = targetMonster.transform.position + targetMonster.GetBottomOffset();
        targetPosition.z -= 0.1f;
        // The -0.1 z here and the +0.1 below cancel out, leaving the instance at the target's z
        // plus the offset's z. Both sides use the EnemyTurnStartFx prefab and differ only in
        // colour and flip.
        var vfxInstance = Instantiate(EnemyTurnStartFx, targetPosition, Quaternion.identity);
        vfxInstance.transform.position += new Vector3(0, 0, 0.1f);
        var spriteColor = GetTurnStartColor(isEnemy);

        // Replaces the colour keys with one flat colour while keeping the prefab's alpha keys, so
        // the fade shape survives.
        vfxInstance.ColorOverLifetime.SetKeys(
            new GradientColorKey[]
            {
                new GradientColorKey(spriteColor, 0.0f),
                new GradientColorKey(spriteColor, 1.0f),
            },
            vfxInstance.ColorOverLifetime.alphaKeys
        );

        // Enemy-turn effects are mirrored regardless of the monster's direction.
        if (isEnemy && vfxInstance.GetComponent<SpriteRenderer>() != null)
        {
            vfxInstance.GetComponent<SpriteRenderer>().flipX = true;
        }

        return vfxInstance;
    }
    CosmeticVfxAnimator InstantiateLandingVfx(Monster targetMonster)
    {
        var targetPosition = targetMonster.transform.position + targetMonster.GetBottomOffset();
        targetPosition.z -= 0.1f;
        var vfxInstance = Instantiate(LandingFx, targetPosition, Quaternion.identity);
        if (targetMonster.MonsterDirection == -1 && vfxInstance.GetComponent<SpriteRenderer>() != null)
        {
            vfxInstance.GetComponent<SpriteRenderer>().flipX = true;
        }
        return vfxInstance;
    }

    void InstantiateScreenDamage(Monster targetMonster)
    {
        // Screen overlays appear only for monsters that belong to the player.
        if(!targetMonster.BelongsToPlayer) { return; }

        if (screenDamageInstance != null)
        {
            // Any running overlay is destroyed first so overlays never stack.
            Destroy(screenDamageInstance.gameObject);
        }

        screenDamageInstance =
            Instantiate(ScreenDamageFx, new Vector3(0, 0, 0), Quaternion.identity).GetComponent<CosmeticVfxAnimator>();
        
        // Calculate duration based on the number of missing health
        float remainingHealthPercentage = (float)targetMonster.CurrentHealth / targetMonster.MaxHealth;

        float totalDuration = screenDamageInstance.GetAnimationDuration();
        // Lower health means a longer overlay. With a 4 s clip, health 50/100 gives Lerp(4, 1,
        // 0.5) = 2.5; full health gives 1.
        totalDuration = Mathf.Lerp(totalDuration, 1f, (remainingHealthPercentage));

        // Keeps the result between 1 and 3 s. With a 4 s clip at 25% health, Lerp yields 3.25,
        // which clamps to 3.
        totalDuration = Mathf.Clamp(totalDuration, 1f, 3f);
        screenDamageInstance.Play(totalDuration);
    }
    void InstantiateScreenShield(Monster targetMonster)
    {
        if(!targetMonster.BelongsToPlayer) { return; }

        if (screenDamageInstance != null)
        {
            Destroy(screenDamageInstance.gameObject);
        }

        screenDamageInstance =
            Instantiate(ShieldScreenDamageFx, new Vector3(0, 0, 0), Quaternion.identity);
        screenDamageInstance.Play();
    }

    CosmeticVfxAnimator InstantiateShieldHit(Monster targetMonster)
    {
        // 20 units right of player monsters and 20 units left of enemies.
        var offset = new Vector3(20, 0, 0);
        if (!targetMonster.BelongsToPlayer)
        {
            offset *= -1;
        }
        var vfxInstance = Instantiate(ShieldHitFx, targetMonster.transform.position + offset, Quaternion.identity);

        // The same light blue that GetTurnStartColor returns for the player.
        var spriteColor = new Color(0.5f, 0.75f, 1);

        vfxInstance.ColorOverLifetime.SetKeys(
            new GradientColorKey[]
            {
                new GradientColorKey(spriteColor, 0.0f),
                new GradientColorKey(spriteColor, 1.0f),
            },
            vfxInstance.ColorOverLifetime.alphaKeys
        );
        return vfxInstance;
    }

    CosmeticVfxAnimator InstantiatePoiseBreak(Monster targetMonster)
    {
        // Takes the element of the first Stagger entry, so the monster needs at least one.
        var poiseElement = targetMonster.SkillManager.Stagger[0].Element;

        var targetPosition = targetMonster.transform.position + targetMonster.GetBottomOffset();
        var vfxInstance = Instantiate(PoiseBreakFx, targetPosition, Quaternion.identity);
        var spriteColor = GetElementColor(poiseElement);
        
        // GetComponentsInChildren includes the root, so the instance and every nested animator get
        // the element colour.
        foreach (var paticleEffect in vfxInstance.GetComponentsInChildren<CosmeticVfxAnimator>())
        {
            spriteColor = GetElementColor(poiseElement);
            paticleEffect.ColorOverLifetime.SetKeys(
                new GradientColorKey[]
                {
                    new GradientColorKey(spriteColor, 0.0f),
                    new GradientColorKey(spriteColor, 1.0f),
                },
                paticleEffect.ColorOverLifetime.alphaKeys
            );
        }

        return vfxInstance;
    }

    CosmeticVfxAnimator InstantiateActionInterrupted(Monster targetMonster)
    {
        var vfxInstance = Instantiate(ActionInterruptedFx, targetMonster.transform.position, Quaternion.identity);

        return vfxInstance;
    }

    /// <summary>
    /// Only Water, Fire, Wind and Earth have their own colour. Any other element falls to the
    /// default.
    /// </summary>
    Color GetElementColor(EElement element)
    {
        switch (element)
        {
            case EElement.Water: return new Color(0.301f, 0.574f, 0.926f);
            case EElement.Fire: return new Color(1, 0.152f, 0.41f);
            case EElement.Wind: return new Color(0.469f, 0.844f, 0.312f);
            case EElement.Earth: return new Color(0.9f, 0.75f, 0.184f);
            default: return new Color(50, 50, 50);
        }
    }

    /// <summary>
    /// Red for enemy turns and light blue for player turns.
    /// </summary>
    public Color GetTurnStartColor(bool isEnemyTurn)
    {
        if (isEnemyTurn)
        {
            return new Color(1, 0.3f, 0.3f);
        }

        return new Color(0.5f, 0.75f, 1);
    }

    /// <summary>
    /// Each side's purge shows on the opposing HUD: a non-player caller spawns at the player's
    /// aether display, and a player caller at the enemy's.
    /// </summary>
    public void PlayEffect(Monster callingObject, EElement aetherToPurge)
    {
        Transform targetAetherTransform = null;
        CosmeticVfxAnimator vfxInstance = null;
        // Subtracted from the display position: 5 units left and 30 below. The instance is
        // parented to that display so it follows it.
        var offset = new Vector3(5, 30, 0);
        if (!callingObject.BelongsToPlayer)
        {
            if (aetherToPurge == EElement.Earth)
            {
                targetAetherTransform = CombatUIController.Instance.PlayerAetherHUD.EarthDisplay.transform;
                vfxInstance = Instantiate(AetherPurgeFx, targetAetherTransform.position - offset, Quaternion.identity,
                    CombatUIController.Instance.PlayerAetherHUD.EarthDisplay.transform);
            }
            else if (aetherToPurge == EElement.Water)
            {
                targetAetherTransform = CombatUIController.Instance.PlayerAetherHUD.WaterDisplay.transform;
                vfxInstance = Instantiate(AetherPurgeFx, targetAetherTransform.position - offset, Quaternion.identity,
                    CombatUIController.Instance.PlayerAetherHUD.WaterDisplay.transform);
            }
            else if (aetherToPurge == EElement.Fire)
            {
                targetAetherTransform = CombatUIController.Instance.PlayerAetherHUD.FireDisplay.transform;
                vfxInstance = Instantiate(AetherPurgeFx, targetAetherTransform.position - offset, Quaternion.identity,
                    CombatUIController.Instance.PlayerAetherHUD.FireDisplay.transform);
            }
            else if (aetherToPurge == EElement.Wind)
            {
                targetAetherTransform = CombatUIController.Instance.PlayerAetherHUD.WindDisplay.transform;
                vfxInstance = Instantiate(AetherPurgeFx, targetAetherTransform.position - offset, Quaternion.identity,
                    CombatUIController.Instance.PlayerAetherHUD.WindDisplay.transform);
            }
            else if (aetherToPurge == EElement.Wild)
            {
                targetAetherTransform = CombatUIController.Instance.PlayerAetherHUD.WildDisplay.transform;
                vfxInstance = Instantiate(AetherPurgeFx, targetAetherTransform.position - offset, Quaternion.identity,
                    CombatUIController.Instance.PlayerAetherHUD.WildDisplay.transform);
            }
        }
        else
        {
            if (aetherToPurge == EElement.Earth)
            {
                targetAetherTransform = CombatUIController.Instance.EnemyAetherHUD.EarthDisplay.transform;
                vfxInstance = Instantiate(AetherPurgeFx, targetAetherTransform.position - offset, Quaternion.identity,
                    CombatUIController.Instance.EnemyAetherHUD.EarthDisplay.transform);
            }
            else if (aetherToPurge == EElement.Water)
            {
                targetAetherTransform = CombatUIController.Instance.EnemyAetherHUD.WaterDisplay.transform;
                vfxInstance = Instantiate(AetherPurgeFx, targetAetherTransform.position - offset, Quaternion.identity,
                    CombatUIController.Instance.EnemyAetherHUD.WaterDisplay.transform);
            }
            else if (aetherToPurge == EElement.Fire)
            {
                targetAetherTransform = CombatUIController.Instance.EnemyAetherHUD.FireDisplay.transform;
                vfxInstance = Instantiate(AetherPurgeFx, targetAetherTransform.position - offset, Quaternion.identity,
                    CombatUIController.Instance.EnemyAetherHUD.FireDisplay.transform);
            }
            else if (aetherToPurge == EElement.Wind)
            {
                targetAetherTransform = CombatUIController.Instance.EnemyAetherHUD.WindDisplay.transform;
                vfxInstance = Instantiate(AetherPurgeFx, targetAetherTransform.position - offset, Quaternion.identity,
                    CombatUIController.Instance.EnemyAetherHUD.WindDisplay.transform);
            }
            else if (aetherToPurge == EElement.Wild)
            {
                targetAetherTransform = CombatUIController.Instance.EnemyAetherHUD.WildDisplay.transform;
                vfxInstance = Instantiate(AetherPurgeFx, targetAetherTransform.position - offset, Quaternion.identity,
                    CombatUIController.Instance.EnemyAetherHUD.WildDisplay.transform);
            }
        }

        // Elements outside the five handled ones leave vfxInstance null, and nothing plays.
        if (vfxInstance != null)
        {
            vfxInstance.Play();
        }
    }

    /// <summary>
    /// ScreenFlash and AetherPurge have no case in InstantiateEffect, so passing them to PlayEffect
    /// spawns nothing.
    /// </summary>
    public enum Type
    {
        Jump,
        Hit,
        EnemyTurn,
        PlayerTurn,
        Landing,
        ScreenDamage,
        ShieldScreenDamage,
        ShieldHit,
        ScreenFlash,
        PoiseBreak,
        AetherPurge,
        CriticalHit,
        ActionInterrupted
    }
}

/*
 * Shows a copy of a monster's overworld sprite, then turns it into particles and destroys itself.
 * SetMonster sets up the sprite, its shift display and the idle-down animation. SetPlayer gives
 * each particle system a target transform. StartDissolve runs HandleDissolve once: it waits, hands
 * the renderer and its texture to the particle shapes, hides the sprite and shadow, waits again,
 * then destroys the object. Disabling the component also stops the coroutine and destroys the
 * object.
 */
using System.Collections;
using UnityEngine;

public class ExplorationRebirthVFX : MonoBehaviour
{
    [Header("References - Self")] 
    public SpriteRenderer monsterRenderer;

    public SpriteRenderer shadowRenderer;
    public SpriteAnim monsterAnimator;
    public ParticleSystem[] DissolveParticles;

    [Header("Settings")]
    public float DissolveDelay = 1f;

    public float DissolveTime = 1.5f;
    
    private bool isDissolving;
    void OnDisable()
    {
        StopAllCoroutines();
        Destroy(this.gameObject);
    }

    public void SetMonster(Monster monster)
    {
        monsterRenderer.sprite = monster.Sprite.sprite;
        ShiftedMonsterDisplay.SetupForSprite(monsterRenderer.gameObject, monster, ShiftedMonsterDisplay.ESpriteType.Overworld, EMonsterShift.Auto);
        monsterAnimator.Play(monster.Animator.IdleDown, 1);
    }

    public void SetPlayer(Transform player)
    {
        foreach (var system in DissolveParticles)
        {
            var particleMoveToTransform = system.GetComponent<ParticleMoveToTransform>();

            if (particleMoveToTransform == null)
            {
                // This leaves the whole method, so the systems after the first one without
                // ParticleMoveToTransform get no target.
                return;
            }
            
            particleMoveToTransform.SetTarget(player);
        }
    }

    public void StartDissolve()
    {
        // Later calls are ignored, so only one dissolve coroutine can run.
        if (isDissolving) return;

        isDissolving = true;
        
        StartCoroutine(HandleDissolve());
    }

    private IEnumerator HandleDissolve()
    {
        // With the defaults, the object lives 1 + 1.5 = 2.5 seconds after StartDissolve.
        yield return new WaitForSeconds(DissolveDelay);

        // Without a sprite there is nothing to sample, so the object is removed right after the
        // delay and no particles play.
        if (monsterRenderer == null || monsterRenderer.sprite == null)
        {
            Destroy(this.gameObject);
            yield break;
        }

        foreach (var system in DissolveParticles)
        {
            var shape = system.shape;
            shape.spriteRenderer = monsterRenderer;
            shape.texture = monsterRenderer.sprite.texture;
            
            system.Play();
        }

        // The renderers are hidden only after the particles start, so the sprite seems to turn
        // into them.
        monsterRenderer.enabled = false;
        shadowRenderer.enabled = false;

        yield return new WaitForSeconds(DissolveTime);

        Destroy(this.gameObject);
    }
}

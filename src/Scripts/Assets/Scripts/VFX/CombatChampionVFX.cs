/*
 * Marks a champion monster with an outline shader and sprite-driven particles. SetMonster must run
 * first. It caches the monster's SpriteRenderer and material, writes the outline properties,
 * points emitter-shape systems at the sprite, and copies the sprite into texture-sheet systems.
 * Update then re-copies the current sprite each frame so those particles follow the animation.
 * DisableVFX turns the outline flags off and stops every listed system.
 */
using System.Collections.Generic;
using UnityEngine;

public class CombatChampionVFX : MonoBehaviour
{
    [Header("Settings")]
    public Color OutlineColor = Color.white;
    public float OutlineThickness = 2f;
    public float FuzzyScale = 100f;

    [Header("References - Self")]
    public List<ParticleSystem> UsingSpriteAsEmitter;
    public List<ParticleSystem> UsingSpriteAsParticles;

    Monster championMonster;
    SpriteRenderer monsterRenderer;
    Material monsterMaterial;

    private void Update()
    {
        if (championMonster == null)
        {
            return;
        }

        UpdateSpriteAsParticlesSystems();
    }

    public void SetMonster(Monster championMonster)
    {
        if (championMonster == null) { return; }
        
        this.championMonster = championMonster;

        monsterRenderer = championMonster.Animator.GetComponent<SpriteRenderer>();
        // Reading .material gives this renderer its own material instance, so outline changes
        // affect only this monster.
        monsterMaterial = monsterRenderer?.material;

        // Registers back on the monster so other code can reach this component through it.
        championMonster.ChampionVFX = this;

        SetupChampionMaterial();
        UpdateSpriteAsEmitterSystems();
        UpdateSpriteAsParticlesSystems();
    }

    public void SetColor(Color color)
    {
        // Does nothing until SetMonster has found a material.
        if (monsterMaterial == null) { return; }

        OutlineColor = color;

        monsterMaterial.SetColor("_OutlineColor", color);
    }

    public void SetupChampionMaterial()
    {
        monsterMaterial.SetColor("_OutlineColor", OutlineColor);
        monsterMaterial.SetFloat("_OutlineThickness", OutlineThickness);
        // The shader toggles are floats: 1 turns them on and DisableVFX sets them back to 0.
        monsterMaterial.SetFloat("_ShowOutline", 1);
        monsterMaterial.SetFloat("_FuzzyOutline", 1);
        monsterMaterial.SetFloat("_FuzzyScale", FuzzyScale);
    }

    void UpdateSpriteAsEmitterSystems()
    {
        foreach (var particleSystem in UsingSpriteAsEmitter)
        {
            var shape = particleSystem.shape;
            shape.spriteRenderer = monsterRenderer;
            shape.texture = championMonster.GetComponent<MonsterAnimator>().Texture;
        }
    }

    void UpdateSpriteAsParticlesSystems()
    {
        foreach (var particleSystem in UsingSpriteAsParticles)
        {
            // Overwrites sprite slot 0 with the frame currently shown on the monster.
            particleSystem.textureSheetAnimation.SetSprite(0, monsterRenderer.sprite);
        }
    }

    public void DisableVFX()
    {
        monsterMaterial.SetFloat("_ShowOutline", 0f);
        monsterMaterial.SetFloat("_FuzzyOutline", 0f);

        foreach (var particleSystem in UsingSpriteAsEmitter)
        {
            particleSystem.Stop();
        }

        foreach (var particleSystem in UsingSpriteAsParticles)
        {
            particleSystem.Stop();
        }
    }
}

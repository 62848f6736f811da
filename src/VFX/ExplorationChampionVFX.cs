/*
 * Gives an overworld champion monster's sprite an outline through its material and feeds that
 * sprite to two groups of particle systems. SetMonster stores the monster, takes the
 * SpriteRenderer on its Animator's object, writes the outline shader properties, then points the
 * emitter-shape systems at the renderer and sprite sheet. Update then copies the renderer's
 * current sprite into the particle-sprite systems every frame, so they follow the monster's
 * animation.
 */
using System.Collections.Generic;
using UnityEngine;

public class ExplorationChampionVFX : MonoBehaviour
{
    [Header("References - Self")] 
    public List<ParticleSystem> UsingSpriteAsEmitter;

    public List<ParticleSystem> UsingSpriteAsParticles;
    
    [Header("Settings")]
    public Color OutlineColor = Color.white;

    public float OutlineThickness = 2;
    public float FuzzyScale = 100;

    private OverworldMonster championMonster;
    private SpriteRenderer monsterRenderer;
    private Material monsterMaterial;

    private void Update()
    {
        // Until SetMonster has stored a monster there is no renderer to read from.
        if (championMonster == null) return;
        
        UpdateSpriteAsParticlesSystems();
    }

    public void SetMonster(OverworldMonster championMonster)
    {
        if (championMonster == null) return;
        
        this.championMonster = championMonster;
        monsterRenderer = championMonster.Animator.GetComponent<SpriteRenderer>();
        // Reading material gives this renderer its own material instance, so the outline settings
        // do not change other renderers that share the material.
        monsterMaterial = monsterRenderer?.material;

        SetupChampionMaterial();
        
        UpdateSpriteAsEmitterSystems();
        UpdateSpriteAsParticlesSystems();
    }

    public void SetupChampionMaterial()
    {
        monsterMaterial.SetColor("_OutlineColor", OutlineColor);
        monsterMaterial.SetFloat("_OutlineThickness", OutlineThickness);
        monsterMaterial.SetFloat("_ShowOutline", 1);
        monsterMaterial.SetFloat("_FuzzyOutline", 1);
        monsterMaterial.SetFloat("_FuzzyScale", FuzzyScale);
    }

    private void UpdateSpriteAsEmitterSystems()
    {
        foreach (var system in UsingSpriteAsEmitter)
        {
            var shape = system.shape;
            shape.spriteRenderer = monsterRenderer;
            // The shape takes its texture from the MonsterAnimator on the monster, not from the
            // renderer's current sprite.
            shape.texture = championMonster.Monster.GetComponent<MonsterAnimator>().ExplorationSpritesheet;
        }
    }

    private void UpdateSpriteAsParticlesSystems()
    {
        foreach (var system in UsingSpriteAsParticles)
        {
            // Slot 0 of the texture sheet animation is overwritten with the current frame each
            // call.
            system.textureSheetAnimation.SetSprite(0, monsterRenderer.sprite);
        }
    }
}

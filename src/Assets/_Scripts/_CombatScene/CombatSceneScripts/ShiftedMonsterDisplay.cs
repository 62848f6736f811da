/*
 * Replaces a SpriteRenderer's sprites with a shifted monster's alternative set on every frame.
 * SetupForSprite adds or reuses the component and calls SetShift. SetShift reads the monster's
 * shift override and, once per monster, builds a map from each source sprite name to its
 * replacement, loaded from Resources. LateUpdate then swaps the sprite set this frame for its
 * mapped replacement whenever DisplayType is Shifted.
 */
using System.Collections.Generic;
using UnityEngine;
public class ShiftedMonsterDisplay : MonoBehaviour
{
    public EMonsterShift DisplayType;
    private Dictionary<string, Sprite> Sprites;
    
    private SpriteRenderer spriteRenderer;
    private ESpriteType spriteType;
    private MonsterShift shiftData;
    private Monster monster;
    
    public void SetShift(Monster monster, EMonsterShift shift, ESpriteType spriteType = ESpriteType.Battle)
    {
        DisplayType = shift;
        shiftData = monster.GetShiftOverride(shift);
        this.spriteType = spriteType;

        spriteRenderer = GetComponent<SpriteRenderer>();
        // The map is rebuilt only when the monster changes. The same monster with a different
        // sprite type keeps its old map.
        if (this.monster != monster)
        {
            Sprites = null;
            this.monster = monster;
        }
        
        if (shiftData != null && monster != null && spriteRenderer != null)
        {
            InitializeShiftSprite();
        }
    }

    private void LateUpdate()
    {
        // Running in LateUpdate applies the swap after Update and Animator changes to the sprite
        // in the same frame.
        Sprite sprite = GetShiftedSpriteOverride();
        if (sprite != null)
            spriteRenderer.sprite = sprite;
    }

    public Sprite GetShiftedSpriteOverride()
    {
        // Looks up the current sprite by name. It returns null when the display is not Shifted,
        // the map is missing, or the name has no entry.
        if (DisplayType == EMonsterShift.Shifted && Sprites != null && spriteRenderer != null && spriteRenderer.sprite != null && Sprites.ContainsKey(spriteRenderer.sprite.name))
        {
            return Sprites[spriteRenderer.sprite.name];
        }

        return null;
    }

    private void InitializeShiftSprite()
    {
        // The map is built only once. If either sprite is missing, it stays empty and no swap
        // happens.
        if (Sprites == null)
        {
            Sprites = new Dictionary<string, Sprite>();
            Sprite sourceSprite = GetSourceSprite(spriteType);
            Sprite replaceSprite = GetReplaceSprite(spriteType);

            if (sourceSprite == null || replaceSprite == null)
            {
                return;
            }
            
            // We assume a naming convention with the last two parts being _{Target}_{Index}
            // Here we remove the target and index for searching the source folder
            string sourceBaseName = sourceSprite.name.Substring(0, sourceSprite.name.LastIndexOf("_"));
            // For example, a source named "A_Idle_3" gives the base "A_Idle", and a replacement
            // named "B_Idle_0" gives the folder "B_Idle". A loaded "B_Idle_7" is then stored under
            // the key "A_Idle_7".
            string replaceFolder = replaceSprite.name.Substring(0, replaceSprite.name.LastIndexOf("_"));
            
            Sprite[] replaceSprites = Resources.LoadAll<Sprite>(GetSpritePath(spriteType) + replaceFolder);
            foreach (Sprite sprite in replaceSprites)
            {
                // But when setting the sprite we mainly want to keep its specific function, so we just exchange the first
                // two parts
                int replaceIndexCutOff = sprite.name.LastIndexOf("_");
                string replaceIndexName = sprite.name.Substring(replaceIndexCutOff, sprite.name.Length - replaceIndexCutOff);
                
                string newSpriteName = sourceBaseName + replaceIndexName;
                // Two loaded sprites ending in the same suffix make Dictionary.Add throw on the
                // duplicate key.
                Sprites.Add(newSpriteName, sprite);
            }
        }
    }

    private Sprite GetSourceSprite(ESpriteType spriteType)
    {
        switch (spriteType)
        {
            case ESpriteType.Battle:
                return shiftData.BattleSpriteSource;
            case ESpriteType.Overworld:
                return shiftData.OverworldSpriteSource;
            case ESpriteType.Projectile:
                return shiftData.ProjectileSpriteSource;
        }

        return null;
    }
    
    private Sprite GetReplaceSprite(ESpriteType spriteType)
    {
        switch (spriteType)
        {
            case ESpriteType.Battle:
                return shiftData.BattleSpriteReplace;
            case ESpriteType.Overworld:
                return shiftData.OverworldSpriteReplace;
            case ESpriteType.Projectile:
                return shiftData.ProjectileSpriteReplace;
        }

        return null;
    }

    /// <summary>
    /// Projectile sprites share the battle folder. Any other type gives an empty prefix.
    /// </summary>
    private string GetSpritePath(ESpriteType spriteType)
    {
        switch (spriteType)
        {
            case ESpriteType.Battle:
            case ESpriteType.Projectile:
                return "Monsters/BattleSprites/";
            case ESpriteType.Overworld:
                return "Monsters/OverworldSprites/";
        }

        return "";
    }

    /// <summary>
    /// Auto resolves to the monster's current Shift, and an existing component on the object is
    /// reused instead of adding another.
    /// </summary>
    public static void SetupForSprite(GameObject spriteGO, Monster monster, ESpriteType spriteType = ESpriteType.Battle, EMonsterShift shift = EMonsterShift.Auto)
    {
        ShiftedMonsterDisplay display = spriteGO.GetComponent<ShiftedMonsterDisplay>();

        if (shift == EMonsterShift.Auto)
        {
            shift = monster.Shift;
        }
        
        if (display == null)
        {
            display = spriteGO.AddComponent<ShiftedMonsterDisplay>();
        }

        display.SetShift(monster, shift, spriteType);
    }

    public enum ESpriteType
    {
        Battle,
        Overworld,
        Projectile
    }
}

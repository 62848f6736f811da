using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds a count per element plus a parallel set of preview counts. Outside a combat preview, Set
/// writes both sets. During a preview only the preview set changes, so the real counts survive
/// until ClearPreview or a later real Set.
/// </summary>
[Serializable]
public class Aether
{
    public int Fire;
    public int Water;
    public int Wind;
    public int Earth;
    public int Wild;
    public int Neutral;
    public int Any;
    public bool WasInitialized { get; private set; }

    /// <summary>
    /// Loops cast 0..AetherTypes-1 to EElement, so the first six EElement values must be Fire,
    /// Water, Wind, Earth, Wild, Neutral in that order. Any lies outside that range and is never
    /// summed.
    /// </summary>
    public static int AetherTypes = 6;
    public static int AetherMainTypesAndWild = 5;
    public static int AetherMainTypes = 4;
    public static List<EElement> ElementArray = new() { EElement.Fire, EElement.Water, EElement.Wind, EElement.Earth, EElement.Wild };
    /// <summary>
    /// One shared instance used as a zero baseline; modifying it would change every later caller
    /// that reads it.
    /// </summary>
    public static Aether Empty = new Aether();
    
    //Also keep track of Aether previews for when using Actions on your opponent's turn.
    private int previewFire;
    private int previewWater;
    private int previewWind;
    private int previewEarth;
    private int previewWild;
    private int previewNeutral;

    public Aether()
    {
    }
    
    public Aether(EElement element, int amount = 1)
    {
        Modify(element, amount);
    }

    public Aether(int fire, int water, int wind, int earth, int wild = 0, int neutral = 0, int any = 0)
    {
        Fire = fire;
        Water = water;
        Wind = wind;
        Earth = earth;
        Wild = wild;
        Neutral = neutral;
        Any = any;
        
        Initialize();
    }

    public Aether(Aether aether)
    {
        Fire = aether.Fire;
        Water = aether.Water;
        Wind = aether.Wind;
        Earth = aether.Earth;
        Wild = aether.Wild;
        Neutral = aether.Neutral;
        // A source that was never initialized has stale preview fields, so its real counts are
        // taken as the preview instead.
        if (aether.WasInitialized)
        {
            previewFire = aether.previewFire;
            previewWater = aether.previewWater;
            previewWind = aether.previewWind;
            previewEarth = aether.previewEarth;
            previewWild = aether.previewWild;
            previewNeutral = aether.previewNeutral;
        }
        else
        {
            previewFire = aether.Fire;
            previewWater = aether.Water;
            previewWind = aether.Wind;
            previewEarth = aether.Earth;
            previewWild = aether.Wild;
            previewNeutral = aether.Neutral;
        }
        Any = aether.Any;
        WasInitialized = true;
    }

    /// <summary>
    /// Snapshots the real counts into the preview set once. Serialized instances and the
    /// parameterless constructor skip this, so Get and Set call it before first use.
    /// </summary>
    private void Initialize()
    {
        if (!WasInitialized)
        {
            previewFire = Fire;
            previewWater = Water;
            previewWind = Wind;
            previewEarth = Earth;
            previewWild = Wild;
            previewNeutral = Neutral;
            WasInitialized = true;
        }
    }

    /// <summary>
    /// Includes Wild and Neutral but not Any.
    /// </summary>
    public int TotalCurrentAether
    {
        get
        {
            int total = 0;
            for (int aether = 0; aether < AetherTypes; aether++)
            {
                total += Get(aether);
            }
            return total;
        }
    }

    public int Get(int element)
    {
        return Get((EElement)element);
    }

    /// <summary>
    /// Compares only the four main elements, one for one. Wild is not used to cover a shortfall,
    /// and Wild, Neutral and Any costs are ignored.
    /// </summary>
    public bool HasSufficientAether(Aether other)
    {
        for (int aether = 0; aether < AetherMainTypes; aether++)
        {
            if (other.Get(aether) > Get(aether))
            {
                return false;
            }
        }
        return true;
    }

    public int Get(EElement element)
    {
        Initialize();
        // In a combat preview every read comes from the preview counts, including the reads made
        // by Modify, Add and Subtract.
        if (CombatController.Instance != null && CombatStateManager.Instance.IsPreview)
        {
            return GetPreview(element);
        }
        switch (element)
        {
            case EElement.Fire:
                return Fire;
            case EElement.Water:
                return Water;
            case EElement.Wind:
                return Wind;
            case EElement.Earth:
                return Earth;
            case EElement.Wild:
                return Wild;
            case EElement.Neutral:
                return Neutral;
        }
        // Any, and every value outside the six counted elements, reads the Any field.
        return Any;
    }

    public int GetAll(bool includeWildAether = false)
    {
        return Get(EElement.Fire) + Get(EElement.Water) + Get(EElement.Wind) + Get(EElement.Earth) + (includeWildAether ? Get(EElement.Wild) : 0) + Get(EElement.Neutral);
    }

    public int GetPreview(EElement element)
    {
        switch (element)
        {
            case EElement.Fire:
                return previewFire;
            case EElement.Water:
                return previewWater;
            case EElement.Wind:
                return previewWind;
            case EElement.Earth:
                return previewEarth;
            case EElement.Wild:
                return previewWild;
            case EElement.Neutral:
                return previewNeutral;
        }
        
        return Any;
    }

    public void Set(int element, int value)
    {
        Set((EElement)element, value);
    }

    public void Set(EElement element, int value)
    {
        Initialize();
        // The preview value is always written; the real value is written only outside a combat
        // preview.
        SetPreview(element, value);
        if (CombatController.Instance == null || !CombatStateManager.Instance.IsPreview)
        {
            switch (element)
            {
                case EElement.Fire:
                    Fire = value;
                    break;
                case EElement.Water:
                    Water = value;
                    break;
                case EElement.Wind:
                    Wind = value;
                    break;
                case EElement.Earth:
                    Earth = value;
                    break;
                case EElement.Wild:
                    Wild = value;
                    break;
                case EElement.Neutral:
                    Neutral = value;
                    break;
                default:
                    Any = value;
                    break;
            }
        }
    }

    public void SetPreview(EElement element, int value)
    {
        switch (element)
        {
            case EElement.Fire:
                previewFire = value;
                break;
            case EElement.Water:
                previewWater = value;
                break;
            case EElement.Wind:
                previewWind = value;
                break;
            case EElement.Earth:
                previewEarth = value;
                break;
            case EElement.Wild:
                previewWild = value;
                break;
            case EElement.Neutral:
                previewNeutral = value;
                break;
            default:
                Any = value;
                break;
        }
    }

    /// <summary>
    /// Set the state of the other aether onto this one
    /// </summary>
    public void Set(Aether other)
    {
        other.Initialize();
        Fire = other.Fire;
        Water = other.Water;
        Wind = other.Wind;
        Earth = other.Earth;
        Wild = other.Wild;
        Any = other.Any;
        Neutral = other.Neutral;
        previewFire = other.previewFire;
        previewWater = other.previewWater;
        previewWind = other.previewWind;
        previewEarth = other.previewEarth;
        previewWild = other.previewWild;
        previewNeutral = other.previewNeutral;
        WasInitialized = true;
    }

    /// <param name="modifyWild">
    /// If modifyWild is true, then negative changes will have a priority of subtracting the normal aether first, then converting wild aether.
    /// Example: An aether of {fire: 1, wild: 2}, if you called Modify(fire, -2, modifyWild=true), then the result would be {fire: 0, wild: 1}.
    /// If modifyWild is false (which is also the default), then any negative changes are intended on modifying the element corresponding to the EElement you're passing in
    /// Example: An aether of {fire: 1, wild: 2}, if you called Modify(fire, -2, modifyWild=false), then the result would be {fire: 0, wild: 2}.
    /// </param>
    public void Modify(EElement element, int delta = 1, bool modifyWild = false)
    {
        // Computed before Set, because Set changes what Get(element) returns. Results are clamped
        // at zero, so counts never go negative through Modify.
        int convertToWild = modifyWild && delta < 0 ? Mathf.Max(0, -delta - Get(element)) : 0;
        Set(element, Mathf.Max(0, Get(element) + delta));
        // Skipped for Wild itself so the same shortfall is not taken twice.
        if (convertToWild > 0 && element != EElement.Wild) Modify(EElement.Wild, -convertToWild);
    }

    /// <summary> Add another aether to this one </summary>
    public void Add(Aether other)
    {
        for (int aether = 0; aether < AetherTypes; aether++)
        {
            Modify((EElement)aether, other.Get(aether));
        }
    }

    /// <summary> Subtract from aether given another as a reference (see param modifyWild in Modify() for more on how wild aether behaves in this context). </summary>
    public void Subtract(Aether other, bool modifyWild = false)
    {
        for (int aether = 0; aether < AetherTypes; aether++)
        {
            Modify((EElement)aether, -other.Get(aether), modifyWild);
        }
    }

    public void MultiplyAllAether(float multiplier)
    {
        for (int aether = 0; aether < AetherTypes; aether++)
        {
            // Mathf.RoundToInt sends .5 to the even integer: 3 × 0.5 gives 2, and 5 × 0.5 also
            // gives 2. Any is not scaled.
            Set(aether, Mathf.RoundToInt(Get(aether)*multiplier));
        }
    }

    /// <summary>
    /// Any and WasInitialized are left unchanged.
    /// </summary>
    public void Clear()
    {
        Fire = 0;
        Water = 0;
        Wind = 0;
        Earth = 0;
        Wild = 0;
        Neutral = 0;
        previewFire = 0;
        previewWild = 0;
        previewWater = 0;
        previewWind = 0;
        previewEarth = 0;
        previewNeutral = 0;
    }

    /// <summary>
    /// This is used to temporarily hide the Preview Aether in situations where the player cannot cast the relevant action due to Aether constraints,
    /// but the actual CombatAether can still cast the action under perfect conditions.
    /// </summary>
    public void ClearPreview()
    {
        previewFire = Fire;
        previewEarth = Earth;
        previewWater = Water;
        previewWind = Wind;
        previewWild = Wild;
        previewNeutral = Neutral;
    }
}

/*
 * Applies a biome's wind parameters as global shader properties, so every shader that reads these
 * names shares one wind. Instance points to a single controller, and any later duplicate destroys
 * its own GameObject in Awake. The thirteen property names are turned into IDs once. Each
 * SetWindSettings call then writes all thirteen values from the given TilemapLevelBiome.
 */
using UnityEngine;

public class ConstantWindController : MonoBehaviour
{
    public static ConstantWindController Instance { get; private set; }

    /// <summary>
    /// The property IDs are looked up once, when the class loads, so each SetWindSettings call
    /// passes ints instead of looking up names.
    /// </summary>
    private static readonly int WindWaveWidth = Shader.PropertyToID("_WindWaveWidth");
    private static readonly int WindWaveHeight = Shader.PropertyToID("_WindWaveHeight");
    private static readonly int WindWaveSteepness = Shader.PropertyToID("_WindWaveSteepness");
    private static readonly int WindWaveSpeed = Shader.PropertyToID("_WindWaveSpeed");
    private static readonly int WindWaveRotation = Shader.PropertyToID("_WindWaveRotation");
    private static readonly int WindMediumWaveStrength = Shader.PropertyToID("_WindMediumWaveStrength");
    private static readonly int WindBigWaveStrength = Shader.PropertyToID("_WindBigWaveStrength");
    private static readonly int WindNoiseScale = Shader.PropertyToID("_WindNoiseScale");
    private static readonly int WindNoiseSpeed = Shader.PropertyToID("_WindNoiseSpeed");
    private static readonly int WindNoiseStrength = Shader.PropertyToID("_WindNoiseStrength");
    private static readonly int WindOutputNoiseScale = Shader.PropertyToID("_WindOutputNoiseScale");
    private static readonly int WindOutputNoiseSpeed = Shader.PropertyToID("_WindOutputNoiseSpeed");
    private static readonly int WindStrength = Shader.PropertyToID("_WindStrength");

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    /// <summary>
    /// Nothing is reset between calls, so the last biome passed in decides the wind until this
    /// method is called again.
    /// </summary>
    public void SetWindSettings(TilemapLevelBiome biome)
    {
        Shader.SetGlobalFloat(WindWaveWidth, biome.WindWaveWidth);
        Shader.SetGlobalFloat(WindWaveHeight, biome.WindWaveHeight);
        Shader.SetGlobalFloat(WindWaveSteepness, biome.WindWaveSteepness);
        Shader.SetGlobalVector(WindWaveSpeed, ToVector4(biome.WindWaveSpeed));
        Shader.SetGlobalFloat(WindWaveRotation, biome.WindWaveRotation);
        Shader.SetGlobalFloat(WindMediumWaveStrength, biome.WindMediumWaveStrength);
        Shader.SetGlobalFloat(WindBigWaveStrength, biome.WindBigWaveStrength);
        Shader.SetGlobalFloat(WindNoiseScale, biome.WindNoiseScale);
        Shader.SetGlobalVector(WindNoiseSpeed, ToVector4(biome.WindNoiseSpeed));
        Shader.SetGlobalFloat(WindNoiseStrength, biome.WindNoiseStrength);
        Shader.SetGlobalFloat(WindOutputNoiseScale, biome.WindOutputNoiseScale);
        Shader.SetGlobalVector(WindOutputNoiseSpeed, ToVector4(biome.WindOutputNoiseSpeed));
        Shader.SetGlobalVector(WindStrength, ToVector4(biome.WindStrength));
    }

    /// <summary>
    /// Global vectors are Vector4, so a 2D value fills x and y and leaves z and w at zero; for
    /// example, (1.5, 0.3) becomes (1.5, 0.3, 0, 0).
    /// </summary>
    private static Vector4 ToVector4(Vector2 value)
    {
        return new Vector4(value.x, value.y, 0f, 0f);
    }
}

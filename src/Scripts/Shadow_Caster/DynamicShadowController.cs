using System.Collections.Generic;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Manages Shadow Casters and Light sources. It dynamically adds or removes light sources, based on light source range and shadow position.
/// </summary>
[AddComponentMenu("Shadows/Dynamic Shadow Controller (deprecated, don't use)")]
public class DynamicShadowController : MonoBehaviour
{
    // Properties
    public static DynamicShadowController Instance { get; private set; }
    
    // Members & References
    
    [Header("Dynamic Shadows are deprecated. Do not use them.")]
    [SerializeField] private float cullingDistance = 12f;
    /// <summary>
    /// While this is null, culling is skipped and every caster stays active.
    /// </summary>
    private Transform cullingReference;
    
    private List<DynamicShadowCaster> shadowCasters = new();
    private List<DynamicShadowLight> lightSources = new();
    private List<ShadowCasterUpdater> updateJobs = new();
    private NativeArray<float3> lightPositions;
    private NativeArray<float> lightRanges;
    private NativeList<JobHandle> updateJobHandles;
    
    // Runtime methods

    private void Awake()
    {
        // allow for only 1 instance at a time + destroy older versions on replacement
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        
        Instance = this;
        
        // From here on this holds the squared distance, e.g. 12 becomes 144, for use with
        // distancesq. Any value written after Awake must already be squared.
        cullingDistance *= cullingDistance; // to increase performance by not calculating the square root
    }

    /// <summary>
    /// Each frame: snapshot the lights, schedule one job per in-range caster, wait for all jobs,
    /// apply the results, then free every TempJob allocation. Disposing before CompleteAll would
    /// free arrays the jobs still read.
    /// </summary>
    private void LateUpdate()
    {
        Debug.LogError("Dynamic Shadow Controller is deprecated, don't use it");
        
        CreateUpdateJobs();
        JobHandle.CompleteAll(updateJobHandles);
        ApplyUpdatesForShadows();
        
        foreach (var updater in updateJobs)
        {
            updater.LightIsActive.Dispose();
        }
        // Disposed every frame even though it is Persistent. The IsCreated check recreates it next
        // frame.
        updateJobHandles.Dispose();
        
        lightPositions.Dispose();
        lightRanges.Dispose();
    }

    public void SetCullingTransform(Transform cullingTransform)
    {
        cullingReference = cullingTransform;
    }

    public void AddShadowCaster(DynamicShadowCaster shadow)
    {
        // Duplicates are ignored.
        if (shadowCasters.Contains(shadow)) return;
        shadowCasters.Add(shadow);
    }

    public void RemoveShadowCaster(DynamicShadowCaster shadow)
    {
        shadowCasters.Remove(shadow);
    }
    
    public void AddLightSource(DynamicShadowLight light)
    {
        if (lightSources.Contains(light)) return;
        lightSources.Add(light);
    }

    public void RemoveLightSource(DynamicShadowLight light)
    {
        // Clears this light's shadows from all casters so none keeps a shadow for an untracked
        // light.
        lightSources.Remove(light);
        
        RemoveShadows(light);
    }
    
    /// <summary>
    /// Culls per caster basis. Creates a job for each caster that stores the light sources and information about whether a caster reacts with that light source.
    /// Handles are stored in an array that will be polled for completion at a point of need.
    /// </summary>
    private void CreateUpdateJobs()
    {
        if (!updateJobHandles.IsCreated)
            updateJobHandles = new NativeList<JobHandle>(Allocator.Persistent);
        updateJobHandles.Clear();
        updateJobs.Clear();
        
        // Index i in these arrays matches lightSources[i] and LightIsActive[i].
        lightPositions = new NativeArray<float3>(lightSources.Count, Allocator.TempJob);
        lightRanges = new NativeArray<float>(lightSources.Count, Allocator.TempJob);

        for (int lightSourceIndex = 0; lightSourceIndex < lightSources.Count; lightSourceIndex++)
        {
            lightPositions[lightSourceIndex] = lightSources[lightSourceIndex].Position;
            lightRanges[lightSourceIndex] = lightSources[lightSourceIndex].Range;
        }
        
        foreach (var shadowCaster in shadowCasters)
        {
            // Casters beyond the squared distance are deactivated and get no job. Those in range
            // are reactivated.
            if (cullingReference != null && math.distancesq(cullingReference.position, shadowCaster.transform.position) > cullingDistance)
            {
                shadowCaster.gameObject.SetActive(false);
            }
            else
            {
                shadowCaster.gameObject.SetActive(true);
                ShadowCasterUpdater calculationJob = new ShadowCasterUpdater
                {
                    RecipientPosition = shadowCaster.transform.position,
                    LightPositions = lightPositions,
                    LightRanges = lightRanges,
                    LightIsActive = new NativeArray<bool>(lightSources.Count, Allocator.TempJob),
                };
                
                // updateJobs follows the order of in-range casters in shadowCasters, and
                // ApplyUpdatesForShadows pairs jobs to casters by that order.
                updateJobs.Add(calculationJob);
                updateJobHandles.Add(calculationJob.Schedule());
            }
        }
    }
    
    /// <summary>
    /// Goes through shadow casters and light sources evaluation for whether light source and shadow caster reacted. Invokes Add or Remove depending on whether the shadow caster reacted.
    /// </summary>
    private void ApplyUpdatesForShadows()
    {
        int jobIndex = 0;

        foreach (var shadowCaster in shadowCasters)
        {
            // Casters deactivated by culling have no job, so they are skipped without advancing
            // jobIndex.
            if (!shadowCaster.isActiveAndEnabled)
                continue;
            
            for (int lightSourceIndex = 0; lightSourceIndex < lightSources.Count; lightSourceIndex++)
            {
                // thankfully we can get away with this + we only pass bool values as a result to the main thread to compare against on the main thread to give the end result
                // the graph of light sources -> shadow casters and once they become active/inactive
                // will work even for 2000 shadows without Update/Render/LateRender in Shadow Casters
                ShadowCasterUpdater job = updateJobs[jobIndex];
                // Both calls happen every frame for every caster and light pair.
                if (job.LightIsActive[lightSourceIndex] == false)
                {
                    shadowCaster.RemoveShadow(lightSources[lightSourceIndex].LightSource);
                }
                else
                {
                    shadowCaster.AddShadow(lightSources[lightSourceIndex].LightSource);
                }
            }
            
            jobIndex++;
        }
    }

    private void RemoveShadows(DynamicShadowLight light)
    {
        foreach (var shadowCaster in shadowCasters)
        {
            shadowCaster.RemoveShadow(light.LightSource);
        }
    }
}

/// <summary>
/// Burst job for one caster that marks each light whose range reaches it. LightIsActive must be at
/// least as long as LightPositions.
/// </summary>
[BurstCompile]
public struct ShadowCasterUpdater : IJob
{
    [ReadOnly] public float3 RecipientPosition;
    [ReadOnly] public NativeArray<float3> LightPositions;
    [ReadOnly] public NativeArray<float> LightRanges;
    
    public NativeArray<bool> LightIsActive;
    
    public void Execute()
    {
        for (int lightSourceIndex = 0; lightSourceIndex < LightPositions.Length; lightSourceIndex++)
        {
            // Uses true distance with <=, so a caster exactly at the range counts as lit.
            LightIsActive[lightSourceIndex] = math.distance(RecipientPosition, LightPositions[lightSourceIndex]) <= LightRanges[lightSourceIndex] ;
        }
    }
}

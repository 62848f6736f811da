// Stand-in for UnityEngine.ParticleSystem, its modules, MinMaxCurve/MinMaxGradient, Particle and ParticleSystemRenderer (Unity engine): a system plays for its duration, emits and ages particles each frame, then stops (and runs its stop action); nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemShapeType
    {
        Sphere = 0,
        Hemisphere = 2,
        Cone = 4,
        Box = 5,
        Mesh = 6,
        Circle = 10,
        Edge = 12,
        MeshRenderer = 13,
        SkinnedMeshRenderer = 14,
        Donut = 17,
        Rectangle = 18,
        Sprite = 19,
        SpriteRenderer = 20
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    public enum ParticleSystemStopAction
    {
        None = 0,
        Disable = 1,
        Destroy = 2,
        Callback = 3
    }

    public enum ParticleSystemSimulationSpace
    {
        Local = 0,
        World = 1,
        Custom = 2
    }

    public enum ParticleSystemCurveMode
    {
        Constant = 0,
        Curve = 1,
        TwoCurves = 2,
        TwoConstants = 3
    }

    public enum ParticleSystemGradientMode
    {
        Color = 0,
        Gradient = 1,
        TwoColors = 2,
        TwoGradients = 3,
        RandomColor = 4
    }

    // As in Unity, a particle system always comes with its renderer.
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        #region Curves and gradients

        [Serializable]
        public struct MinMaxCurve
        {
            [SerializeField] private ParticleSystemCurveMode m_Mode;
            [SerializeField] private float m_ConstantMin;
            [SerializeField] private float m_ConstantMax;
            [SerializeField] private float m_CurveMultiplier;
            [SerializeField] private AnimationCurve m_CurveMin;
            [SerializeField] private AnimationCurve m_CurveMax;

            public MinMaxCurve(float constant)
            {
                m_Mode = ParticleSystemCurveMode.Constant;
                m_ConstantMin = 0f;
                m_ConstantMax = constant;
                m_CurveMultiplier = 0f;
                m_CurveMin = null;
                m_CurveMax = null;
            }

            public MinMaxCurve(float min, float max)
            {
                m_Mode = ParticleSystemCurveMode.TwoConstants;
                m_ConstantMin = min;
                m_ConstantMax = max;
                m_CurveMultiplier = 0f;
                m_CurveMin = null;
                m_CurveMax = null;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve)
            {
                m_Mode = ParticleSystemCurveMode.Curve;
                m_ConstantMin = 0f;
                m_ConstantMax = 0f;
                m_CurveMultiplier = multiplier;
                m_CurveMin = null;
                m_CurveMax = curve;
            }

            public ParticleSystemCurveMode mode { get => m_Mode; set => m_Mode = value; }
            public float constant { get => m_ConstantMax; set => m_ConstantMax = value; }
            public AnimationCurve curve { get => m_CurveMax; set => m_CurveMax = value; }

            public float Evaluate(float time) => Evaluate(time, 1f);

            public float Evaluate(float time, float lerpFactor)
            {
                switch (m_Mode)
                {
                    case ParticleSystemCurveMode.Constant:
                        return m_ConstantMax;
                    case ParticleSystemCurveMode.TwoConstants:
                        return Mathf.Lerp(m_ConstantMin, m_ConstantMax, lerpFactor);
                    case ParticleSystemCurveMode.Curve:
                        return m_CurveMax != null ? m_CurveMax.Evaluate(time) * m_CurveMultiplier : 0f;
                    default:
                        float min = m_CurveMin != null ? m_CurveMin.Evaluate(time) : 0f;
                        float max = m_CurveMax != null ? m_CurveMax.Evaluate(time) : 0f;
                        return Mathf.Lerp(min, max, lerpFactor) * m_CurveMultiplier;
                }
            }

            /// <summary>The largest value the curve can give (used for the longest particle lifetime).</summary>
            internal float Max
            {
                get
                {
                    switch (m_Mode)
                    {
                        case ParticleSystemCurveMode.Constant:
                            return m_ConstantMax;
                        case ParticleSystemCurveMode.TwoConstants:
                            return Mathf.Max(m_ConstantMin, m_ConstantMax);
                        default:
                            return Mathf.Max(CurveMax(m_CurveMin), CurveMax(m_CurveMax)) * m_CurveMultiplier;
                    }
                }
            }

            private static float CurveMax(AnimationCurve curve)
            {
                if (curve == null) return 0f;
                float max = 0f;
                for (int i = 0; i <= 20; i++) max = Mathf.Max(max, curve.Evaluate(i / 20f));
                return max;
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        [Serializable]
        public struct MinMaxGradient
        {
            [SerializeField] private ParticleSystemGradientMode m_Mode;
            [SerializeField] private Color m_ColorMin;
            [SerializeField] private Color m_ColorMax;
            [SerializeField] private Gradient m_GradientMin;
            [SerializeField] private Gradient m_GradientMax;

            public MinMaxGradient(Color color)
            {
                m_Mode = ParticleSystemGradientMode.Color;
                m_ColorMin = default(Color);
                m_ColorMax = color;
                m_GradientMin = null;
                m_GradientMax = null;
            }

            public MinMaxGradient(Color min, Color max)
            {
                m_Mode = ParticleSystemGradientMode.TwoColors;
                m_ColorMin = min;
                m_ColorMax = max;
                m_GradientMin = null;
                m_GradientMax = null;
            }

            public MinMaxGradient(Gradient gradient)
            {
                m_Mode = ParticleSystemGradientMode.Gradient;
                m_ColorMin = default(Color);
                m_ColorMax = default(Color);
                m_GradientMin = null;
                m_GradientMax = gradient;
            }

            public ParticleSystemGradientMode mode { get => m_Mode; set => m_Mode = value; }
            public Color color { get => m_ColorMax; set => m_ColorMax = value; }
            public Gradient gradient { get => m_GradientMax; set => m_GradientMax = value; }

            public Color Evaluate(float time) => Evaluate(time, 1f);

            public Color Evaluate(float time, float lerpFactor)
            {
                switch (m_Mode)
                {
                    case ParticleSystemGradientMode.Color:
                        return m_ColorMax;
                    case ParticleSystemGradientMode.TwoColors:
                        return Color.Lerp(m_ColorMin, m_ColorMax, lerpFactor);
                    case ParticleSystemGradientMode.TwoGradients:
                        Color min = m_GradientMin != null ? m_GradientMin.Evaluate(time) : default(Color);
                        Color max = m_GradientMax != null ? m_GradientMax.Evaluate(time) : default(Color);
                        return Color.Lerp(min, max, lerpFactor);
                    default:
                        return m_GradientMax != null ? m_GradientMax.Evaluate(m_Mode == ParticleSystemGradientMode.RandomColor ? lerpFactor : time) : default(Color);
                }
            }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        #endregion

        #region Particle

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float remainingLifetime { get; set; }
            public float startLifetime { get; set; }
            public Color32 startColor { get; set; }
            public float startSize { get; set; }
            public float rotation { get; set; }
            public uint randomSeed { get; set; }
        }

        #endregion

        #region Modules

        [Serializable]
        public class MainModule
        {
            [SerializeField] private float m_Duration = 5f;
            [SerializeField] private bool m_Loop = true;
            [SerializeField] private bool m_PlayOnAwake = true;
            [SerializeField] private MinMaxCurve m_StartLifetime = new MinMaxCurve(5f);
            [SerializeField] private MinMaxCurve m_StartSpeed = new MinMaxCurve(5f);
            [SerializeField] private MinMaxCurve m_StartSize = new MinMaxCurve(1f);
            [SerializeField] private MinMaxCurve m_StartDelay = new MinMaxCurve(0f);
            [SerializeField] private MinMaxCurve m_StartRotation = new MinMaxCurve(0f);
            [SerializeField] private MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);
            [SerializeField] private int m_MaxParticles = 1000;
            [SerializeField] private bool m_UseUnscaledTime;
            [SerializeField] private ParticleSystemStopAction m_StopAction;
            [SerializeField] private ParticleSystemSimulationSpace m_SimulationSpace;

            public float duration { get => m_Duration; set => m_Duration = value; }
            public bool loop { get => m_Loop; set => m_Loop = value; }
            public bool playOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }
            public MinMaxCurve startLifetime { get => m_StartLifetime; set => m_StartLifetime = value; }
            public MinMaxCurve startSpeed { get => m_StartSpeed; set => m_StartSpeed = value; }
            public MinMaxCurve startSize { get => m_StartSize; set => m_StartSize = value; }
            public MinMaxCurve startDelay { get => m_StartDelay; set => m_StartDelay = value; }
            public MinMaxCurve startRotation { get => m_StartRotation; set => m_StartRotation = value; }
            public MinMaxGradient startColor { get => m_StartColor; set => m_StartColor = value; }
            public int maxParticles { get => m_MaxParticles; set => m_MaxParticles = value; }
            public bool useUnscaledTime { get => m_UseUnscaledTime; set => m_UseUnscaledTime = value; }
            public ParticleSystemStopAction stopAction { get => m_StopAction; set => m_StopAction = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => m_SimulationSpace; set => m_SimulationSpace = value; }
        }

        [Serializable]
        public class EmissionModule
        {
            [SerializeField] private bool m_Enabled = true;
            [SerializeField] private MinMaxCurve m_RateOverTime = new MinMaxCurve(10f);

            public bool enabled { get => m_Enabled; set => m_Enabled = value; }
            public MinMaxCurve rateOverTime { get => m_RateOverTime; set => m_RateOverTime = value; }
        }

        [Serializable]
        public class ShapeModule
        {
            [SerializeField] private bool m_Enabled = true;
            /// <summary>
            /// Of the shape settings, only position is read, in Emit. The type, radius, rotation,
            /// scale and sprite sources never spread or aim particles, whereas Unity emits over the
            /// chosen shape and takes each particle's direction from it.
            /// </summary>
            [SerializeField] private ParticleSystemShapeType m_ShapeType = ParticleSystemShapeType.Cone;
            [SerializeField] private SpriteRenderer m_SpriteRenderer;
            [SerializeField] private Sprite m_Sprite;
            [SerializeField] private Texture2D m_Texture;
            [SerializeField] private float m_Radius = 1f;
            [SerializeField] private Vector3 m_Position;
            [SerializeField] private Vector3 m_Rotation;
            [SerializeField] private Vector3 m_Scale = Vector3.one;

            public bool enabled { get => m_Enabled; set => m_Enabled = value; }
            public ParticleSystemShapeType shapeType { get => m_ShapeType; set => m_ShapeType = value; }
            public SpriteRenderer spriteRenderer { get => m_SpriteRenderer; set => m_SpriteRenderer = value; }
            public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
            public Texture2D texture { get => m_Texture; set => m_Texture = value; }
            public float radius { get => m_Radius; set => m_Radius = value; }
            public Vector3 position { get => m_Position; set => m_Position = value; }
            public Vector3 rotation { get => m_Rotation; set => m_Rotation = value; }
            public Vector3 scale { get => m_Scale; set => m_Scale = value; }
        }

        [Serializable]
        public class TextureSheetAnimationModule
        {
            [SerializeField] private bool m_Enabled;
            [SerializeField] private List<Sprite> m_Sprites = new List<Sprite>();

            public bool enabled { get => m_Enabled; set => m_Enabled = value; }
            /// <summary>Replaces the sprite at index (an empty list gets its first entry).</summary>
            public void SetSprite(int index, Sprite sprite)
            {
                if (index == m_Sprites.Count) m_Sprites.Add(sprite);
                else m_Sprites[index] = sprite;
            }
        }

        [Serializable]
        public class SubEmittersModule
        {
            /// <summary>
            /// No particle event reads this flag or the list, so sub-emitters fire only through
            /// TriggerSubEmitter. In Unity, enabled sub-emitters also fire on their own, for
            /// example on particle birth and death.
            /// </summary>
            [SerializeField] private bool m_Enabled;
            [SerializeField] private List<ParticleSystem> m_SubEmitters = new List<ParticleSystem>();

            public bool enabled { get => m_Enabled; set => m_Enabled = value; }
            public int subEmittersCount => m_SubEmitters.Count;

            public ParticleSystem GetSubEmitterSystem(int index) => m_SubEmitters[index];
        }

        #endregion

        private static readonly List<ParticleSystem> systems = new List<ParticleSystem>();

        [SerializeField] private MainModule m_Main = new MainModule();
        [SerializeField] private EmissionModule m_Emission = new EmissionModule();
        [SerializeField] private ShapeModule m_Shape = new ShapeModule();
        [SerializeField] private TextureSheetAnimationModule m_TextureSheetAnimation = new TextureSheetAnimationModule();
        [SerializeField] private SubEmittersModule m_SubEmitters = new SubEmittersModule();

        [NonSerialized] private readonly List<Particle> particles = new List<Particle>();
        [NonSerialized] private bool playing;
        [NonSerialized] private bool emitting;
        [NonSerialized] private float systemTime;
        [NonSerialized] private float emissionDebt;

        static ParticleSystem()
        {
            StandInFrameTicker.RegisterReset(() => systems.Clear());
        }

        public ParticleSystem()
        {
            systems.Add(this);
            StandInFrameTicker.Register(TickAll);
        }

        public MainModule main => m_Main;
        public ShapeModule shape => m_Shape;
        public TextureSheetAnimationModule textureSheetAnimation => m_TextureSheetAnimation;
        public SubEmittersModule subEmitters => m_SubEmitters;

        public bool isPlaying => playing;
        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                if (system.playing && system.emitting) continue;
                system.playing = true;
                system.emitting = true;
                // Start delay is never read, so emission begins on the next tick, while Unity
                // waits startDelay seconds before the system starts emitting.
                system.systemTime = 0f;
                system.emissionDebt = 0f;
            }
        }

        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);

        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system.emitting = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
                {
                    system.particles.Clear();
                }
                if (system.particles.Count == 0) system.Finish();
            }
        }

        /// <summary>Emits count particles now, at the emitter, with the main module's start values.</summary>
        public void Emit(int count)
        {
            for (int i = 0; i < count && particles.Count < m_Main.maxParticles; i++)
            {
                float lerp = Random.value;
                // Only start lifetime is sampled at the system's normalized time. Speed, color,
                // size and rotation below use time 0, and every particle moves straight along +Y.
                // Unity samples all start curves at the current point in the duration and takes
                // direction from the shape.
                float lifetime = m_Main.startLifetime.Evaluate(systemTime / Mathf.Max(m_Main.duration, 0.0001f), lerp);
                particles.Add(new Particle
                {
                    position = m_Main.simulationSpace == ParticleSystemSimulationSpace.World ? transform.position + m_Shape.position : m_Shape.position,
                    velocity = Vector3.up * m_Main.startSpeed.Evaluate(0f, lerp),
                    startLifetime = lifetime,
                    remainingLifetime = lifetime,
                    startColor = m_Main.startColor.Evaluate(0f, lerp),
                    startSize = m_Main.startSize.Evaluate(0f, lerp),
                    rotation = m_Main.startRotation.Evaluate(0f, lerp),
                    randomSeed = (uint)Random.Range(0, int.MaxValue)
                });
            }
        }

        public int GetParticles(Particle[] particles) => GetParticles(particles, particles.Length);

        public int GetParticles(Particle[] particles, int size)
        {
            int count = Mathf.Min(size, Mathf.Min(particles.Length, this.particles.Count));
            for (int i = 0; i < count; i++) particles[i] = this.particles[i];
            return count;
        }

        public void SetParticles(Particle[] particles) => SetParticles(particles, particles.Length);

        public void SetParticles(Particle[] particles, int size)
        {
            this.particles.Clear();
            for (int i = 0; i < size && i < particles.Length; i++)
            {
                if (particles[i].remainingLifetime > 0f) this.particles.Add(particles[i]);
            }
        }

        /// <summary>Makes the sub-emitter at index emit once for each living particle (once if there are none).</summary>
        public void TriggerSubEmitter(int subEmitterIndex)
        {
            ParticleSystem sub = m_SubEmitters.GetSubEmitterSystem(subEmitterIndex);
            if (sub == null) return;
            // The sub-emitter emits one particle per living parent particle, all at its own origin
            // with its own start values. In Unity, triggered sub-emitter particles spawn at the
            // positions of the parent particles that trigger them.
            sub.Emit(Mathf.Max(1, particles.Count));
        }

        private IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            if (!withChildren) return new[] { this };
            return GetComponentsInChildren<ParticleSystem>(true);
        }

        private void Finish()
        {
            if (!playing) return;
            playing = false;
            emitting = false;
            switch (m_Main.stopAction)
            {
                case ParticleSystemStopAction.Destroy:
                    Object.Destroy(gameObject);
                    break;
                case ParticleSystemStopAction.Disable:
                    gameObject.SetActive(false);
                    break;
                case ParticleSystemStopAction.Callback:
                    foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
                    {
                        System.Reflection.MethodInfo method = behaviour.GetType().GetMethod("OnParticleSystemStopped", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                        if (method != null && method.GetParameters().Length == 0) method.Invoke(behaviour, null);
                    }
                    break;
            }
        }

        /// <summary>As in Unity: a system set to play on awake starts whenever its object becomes active.</summary>
        private void OnEnable()
        {
            if (m_Main.playOnAwake) Play(false);
        }

        /// <summary>As in Unity: deactivating the object ends the simulation and its particles.</summary>
        private void OnDisable()
        {
            playing = false;
            emitting = false;
            particles.Clear();
        }

        private void Tick()
        {
            if (!gameObject.activeInHierarchy) return;
            if (!playing && particles.Count == 0) return;

            float dt = (m_Main.useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);

            // Age and move the particles.
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                Particle particle = particles[i];
                particle.remainingLifetime -= dt;
                if (particle.remainingLifetime <= 0f)
                {
                    particles.RemoveAt(i);
                    continue;
                }
                particle.position += particle.velocity * dt;
                particles[i] = particle;
            }

            if (emitting)
            {
                systemTime += dt;
                if (m_Emission.enabled)
                {
                    emissionDebt += m_Emission.rateOverTime.Evaluate(systemTime / Mathf.Max(m_Main.duration, 0.0001f), Random.value) * dt;
                    int count = Mathf.FloorToInt(emissionDebt);
                    emissionDebt -= count;
                    if (count > 0) Emit(count);
                }
                if (systemTime >= m_Main.duration)
                {
                    if (m_Main.loop) systemTime -= m_Main.duration;
                    else emitting = false;
                }
            }

            if (!emitting && particles.Count == 0) Finish();
        }

        private static void TickAll()
        {
            ParticleSystem[] current = systems.ToArray();
            foreach (ParticleSystem system in current)
            {
                if (system == null)
                {
                    // Destroyed: forget it.
                    systems.Remove(system);
                    continue;
                }
                if (system.gameObject != null) system.Tick();
            }
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        [field: SerializeField] public Vector3 flip { get; set; }
    }
}

// Stand-in helper (no Unity counterpart): the per-frame clock of the engine's devices (sound engine callbacks, Animator states) and the animation-event messenger; internal to the stand-in.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Runs the registered device updates once per frame, after Update and before LateUpdate (where Unity advances animation), and the devices' reset actions when the engine host resets.</summary>
    internal static class StandInFrameTicker
    {
        private static readonly List<Action> updates = new List<Action>();

        static StandInFrameTicker()
        {
            EngineHost.AfterUpdate += Tick;
        }

        /// <summary>Clears a device's static state when the engine host resets.</summary>
        public static void RegisterReset(Action reset)
        {
            EngineHost.RegisterResetHook(reset);
        }

        /// <summary>Adds an update that runs every frame from now on (once per update).</summary>
        public static void Register(Action update)
        {
            if (!updates.Contains(update)) updates.Add(update);
        }

        private static void Tick()
        {
            Action[] current = updates.ToArray();
            foreach (Action update in current)
            {
                // As in Unity, an exception in one device's callback is logged and the frame goes on.
                try
                {
                    update();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception is TargetInvocationException && exception.InnerException != null ? exception.InnerException : exception);
                }
            }
        }
    }

    /// <summary>Delivers animation events to the methods of the behaviours on a GameObject, as Unity's SendMessage does.</summary>
    internal static class AnimationEventDispatcher
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static void Fire(GameObject target, AnimationClip clip, AnimationEvent evt)
        {
            if (target == null || string.IsNullOrEmpty(evt.functionName)) return;
            bool received = false;
            foreach (MonoBehaviour behaviour in target.GetComponents<MonoBehaviour>())
            {
                MethodInfo method = FindMethod(behaviour.GetType(), evt.functionName);
                if (method == null) continue;
                received = true;
                ParameterInfo[] parameters = method.GetParameters();
                object[] args = parameters.Length == 0 ? null : new[] { ArgumentFor(parameters[0].ParameterType, evt) };
                method.Invoke(behaviour, args);
            }
            if (!received)
            {
                Debug.LogError("AnimationEvent '" + evt.functionName + "' on animation '" + (clip != null ? clip.name : string.Empty) + "' has no receiver! Are you missing a component?");
            }
        }

        private static MethodInfo FindMethod(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(Flags | BindingFlags.DeclaredOnly))
                {
                    if (method.Name == name && method.GetParameters().Length <= 1) return method;
                }
            }
            return null;
        }

        private static object ArgumentFor(Type type, AnimationEvent evt)
        {
            if (type == typeof(AnimationEvent)) return evt;
            if (type == typeof(string)) return evt.stringParameter;
            if (type == typeof(float)) return evt.floatParameter;
            if (type == typeof(int)) return evt.intParameter;
            if (type.IsEnum) return Enum.ToObject(type, evt.intParameter);
            if (typeof(Object).IsAssignableFrom(type)) return evt.objectReferenceParameter;
            return null;
        }

        /// <summary>Fires the events of a clip whose time lies in (from, to] (or [from, to] when includeStart), wrapping for looping clips.</summary>
        public static void FireBetween(GameObject target, AnimationClip clip, float from, float to, bool includeStart)
        {
            if (clip == null || clip.EventList.Count == 0 || to < from) return;
            float length = clip.length;
            if (!clip.isLooping || length <= 0f)
            {
                FireRange(target, clip, from, to, includeStart);
                return;
            }
            // Looping: walk through each pass over the clip.
            int startPass = Mathf.FloorToInt(from / length);
            int endPass = Mathf.FloorToInt(to / length);
            for (int pass = startPass; pass <= endPass && pass - startPass < 100; pass++)
            {
                float localFrom = pass == startPass ? from - pass * length : 0f;
                float localTo = pass == endPass ? to - pass * length : length;
                FireRange(target, clip, localFrom, localTo, pass == startPass ? includeStart : true);
            }
        }

        private static void FireRange(GameObject target, AnimationClip clip, float from, float to, bool includeStart)
        {
            AnimationEvent[] events = clip.EventList.ToArray();
            foreach (AnimationEvent evt in events)
            {
                bool afterStart = includeStart ? evt.time >= from : evt.time > from;
                if (afterStart && evt.time <= to) Fire(target, clip, evt);
            }
        }
    }
}

// Stand-in for UnityEngine.Physics2D (Unity 2D physics): queries on the colliders' shapes, and a step each frame that moves bodies and sends OnTriggerEnter2D/Stay2D/Exit2D.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        private static readonly List<Collider2D> colliders = new List<Collider2D>();
        private static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();
        private static readonly HashSet<long> ignoredPairs = new HashSet<long>();
        private static Dictionary<long, TriggerContact> contacts = new Dictionary<long, TriggerContact>();

        private struct TriggerContact
        {
            public Collider2D A;
            public Collider2D B;
        }

        static Physics2D()
        {
            EngineHost.PhysicsStep += Simulate;
            EngineHost.RegisterResetHook(ResetState);
        }

        /// <summary>Whether raycasts and shape queries with a layer mask see trigger colliders (Unity's default: true).</summary>
        public static bool queriesHitTriggers { get; set; } = true;

        // ---- registration ----

        internal static void RegisterCollider(Collider2D collider)
        {
            colliders.Add(collider);
        }

        internal static void RegisterBody(Rigidbody2D body)
        {
            bodies.Add(body);
        }

        /// <summary>Forgets every collider, body, ignored pair and contact (between test runs).</summary>
        public static void ResetState()
        {
            colliders.Clear();
            bodies.Clear();
            ignoredPairs.Clear();
            contacts.Clear();
            queriesHitTriggers = true;
        }

        private static long PairKey(Collider2D a, Collider2D b)
        {
            int low = Math.Min(a.physicsId, b.physicsId);
            int high = Math.Max(a.physicsId, b.physicsId);
            return ((long)low << 32) | (uint)high;
        }

        // ---- ignoring ----

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            if (collider1 == null || collider2 == null)
            {
                return;
            }
            long key = PairKey(collider1, collider2);
            if (ignore)
            {
                ignoredPairs.Add(key);
            }
            else
            {
                ignoredPairs.Remove(key);
            }
        }

        public static bool GetIgnoreCollision(Collider2D collider1, Collider2D collider2)
        {
            return collider1 != null && collider2 != null && ignoredPairs.Contains(PairKey(collider1, collider2));
        }

        // ---- queries ----

        private static bool InLayerMask(Collider2D collider, int layerMask)
        {
            return (layerMask & (1 << collider.gameObject.layer)) != 0;
        }

        private static List<Collider2D> LiveColliders()
        {
            colliders.RemoveAll(c => c == null);
            List<Collider2D> live = new List<Collider2D>();
            foreach (Collider2D collider in colliders)
            {
                if (collider.IsActiveInWorld())
                {
                    live.Add(collider);
                }
            }
            return live;
        }

        /// <summary>Fills results with the colliders that pass the filter and overlap the circle; returns their count.</summary>
        public static int OverlapCircle(Vector2 point, float radius, ContactFilter2D contactFilter, List<Collider2D> results)
        {
            results.Clear();
            foreach (Collider2D collider in LiveColliders())
            {
                if (contactFilter.IsFiltering(collider))
                {
                    continue;
                }
                if (collider.GetWorldShape().OverlapsCircle(point, radius))
                {
                    results.Add(collider);
                }
            }
            return results.Count;
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit2D[] hits = RaycastAll(origin, direction, distance, layerMask);
            return hits.Length > 0 ? hits[0] : default(RaycastHit2D);
        }

        /// <summary>All colliders on the ray, nearest first; a ray starting inside a collider hits it at distance 0.</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            Vector2 dir = direction.normalized;
            if (dir == Vector2.zero)
            {
                return hits.ToArray();
            }
            foreach (Collider2D collider in LiveColliders())
            {
                if (!InLayerMask(collider, layerMask) || (collider.isTrigger && !queriesHitTriggers))
                {
                    continue;
                }
                float hitDistance;
                Vector2 normal;
                if (collider.GetWorldShape().Raycast(origin, dir, distance, out hitDistance, out normal))
                {
                    hits.Add(new RaycastHit2D(collider, origin + dir * hitDistance, normal, hitDistance, float.IsInfinity(distance) || distance <= 0f ? 0f : hitDistance / distance));
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        // ---- simulation ----

        private static bool Collides(Collider2D a, Collider2D b)
        {
            return !ignoredPairs.Contains(PairKey(a, b));
        }

        /// <summary>Shortens a dynamic body's move so that its solid colliders do not enter solid colliders they were clear of: whole move, else along x, else along y, else none.</summary>
        internal static Vector2 LimitMove(Rigidbody2D body, Vector2 delta)
        {
            // A blocked move is clipped only to the whole move, to one axis, or to nothing, never
            // to part of the distance, and nothing is pushed apart. Unity's solver instead
            // resolves contacts with friction and bounce and separates bodies that overlap.
            List<Collider2D> own = new List<Collider2D>();
            List<Collider2D> others = new List<Collider2D>();
            foreach (Collider2D collider in LiveColliders())
            {
                if (collider.isTrigger)
                {
                    continue;
                }
                if (collider.attachedRigidbody == body)
                {
                    own.Add(collider);
                }
                else
                {
                    others.Add(collider);
                }
            }
            if (own.Count == 0 || others.Count == 0)
            {
                return delta;
            }
            // Colliders the body already overlaps do not hold it, so it can always move out of them.
            List<KeyValuePair<PhysicsShape2D, Collider2D>> ownShapes = new List<KeyValuePair<PhysicsShape2D, Collider2D>>();
            List<KeyValuePair<Collider2D, Collider2D>> blockingPairs = new List<KeyValuePair<Collider2D, Collider2D>>();
            foreach (Collider2D mine in own)
            {
                PhysicsShape2D shape = mine.GetWorldShape();
                ownShapes.Add(new KeyValuePair<PhysicsShape2D, Collider2D>(shape, mine));
                foreach (Collider2D other in others)
                {
                    if (Collides(mine, other) && !shape.Overlaps(other.GetWorldShape()))
                    {
                        blockingPairs.Add(new KeyValuePair<Collider2D, Collider2D>(mine, other));
                    }
                }
            }
            if (blockingPairs.Count == 0)
            {
                return delta;
            }
            Vector2[] candidates = { delta, new Vector2(delta.x, 0f), new Vector2(0f, delta.y) };
            foreach (Vector2 candidate in candidates)
            {
                if (candidate == Vector2.zero)
                {
                    continue;
                }
                bool blocked = false;
                Dictionary<Collider2D, PhysicsShape2D> moved = new Dictionary<Collider2D, PhysicsShape2D>();
                foreach (KeyValuePair<PhysicsShape2D, Collider2D> entry in ownShapes)
                {
                    moved[entry.Value] = entry.Key.Translated(candidate);
                }
                foreach (KeyValuePair<Collider2D, Collider2D> pair in blockingPairs)
                {
                    if (moved[pair.Key].Overlaps(pair.Value.GetWorldShape()))
                    {
                        blocked = true;
                        break;
                    }
                }
                if (!blocked)
                {
                    return candidate;
                }
            }
            return Vector2.zero;
        }

        /// <summary>
        /// One physics step, run at the start of each frame: bodies move by their velocity, then trigger contacts are
        /// computed (pairs where one collider is a trigger and one side has a Rigidbody2D) and the messages are sent.
        /// </summary>
        private static void Simulate()
        {
            // This stub steps once per frame with Time.deltaTime. Unity by default steps in
            // FixedUpdate with Time.fixedDeltaTime, and can step zero or several times in one
            // frame.
            float deltaTime = Time.deltaTime;
            bodies.RemoveAll(b => b == null);
            foreach (Rigidbody2D body in bodies.ToArray())
            {
                if (body != null && body.IsSimulatedInWorld())
                {
                    body.Step(deltaTime);
                }
            }
            // Only trigger contacts are tracked and sent here. Unity also reports contacts between
            // solid colliders through OnCollisionEnter2D, OnCollisionStay2D and OnCollisionExit2D,
            // which this stub never sends.
            UpdateTriggers();
        }

        private static void UpdateTriggers()
        {
            List<Collider2D> live = LiveColliders();
            Dictionary<long, TriggerContact> current = new Dictionary<long, TriggerContact>();
            Dictionary<Collider2D, Rigidbody2D> bodyOf = new Dictionary<Collider2D, Rigidbody2D>();
            foreach (Collider2D collider in live)
            {
                Rigidbody2D body = collider.attachedRigidbody;
                bodyOf[collider] = body != null && body.simulated ? body : null;
            }
            foreach (Collider2D a in live)
            {
                if (bodyOf[a] == null)
                {
                    continue;
                }
                PhysicsShape2D shapeA = a.GetWorldShape();
                foreach (Collider2D b in live)
                {
                    if (ReferenceEquals(a, b) || (!a.isTrigger && !b.isTrigger) || bodyOf[b] == bodyOf[a])
                    {
                        continue;
                    }
                    long key = PairKey(a, b);
                    if (current.ContainsKey(key) || !Collides(a, b))
                    {
                        continue;
                    }
                    if (shapeA.Overlaps(b.GetWorldShape()))
                    {
                        current[key] = new TriggerContact { A = a, B = b };
                    }
                }
            }

            Dictionary<long, TriggerContact> previous = contacts;
            contacts = current;

            foreach (KeyValuePair<long, TriggerContact> entry in previous)
            {
                if (!current.ContainsKey(entry.Key))
                {
                    SendBoth(entry.Value, "OnTriggerExit2D");
                }
            }
            foreach (KeyValuePair<long, TriggerContact> entry in current)
            {
                SendBoth(entry.Value, previous.ContainsKey(entry.Key) ? "OnTriggerStay2D" : "OnTriggerEnter2D");
            }
        }

        /// <summary>A destroyed collider leaves its trigger contacts at once, and both sides hear the exit (Unity's callbacks on disable).</summary>
        internal static void ColliderDestroyed(Collider2D collider)
        {
            collider.isBeingDestroyed = true;
            foreach (KeyValuePair<long, TriggerContact> entry in new List<KeyValuePair<long, TriggerContact>>(contacts))
            {
                if (ReferenceEquals(entry.Value.A, collider) || ReferenceEquals(entry.Value.B, collider))
                {
                    contacts.Remove(entry.Key);
                    SendBoth(entry.Value, "OnTriggerExit2D");
                }
            }
        }

        private static void SendBoth(TriggerContact contact, string message)
        {
            Collider2D a = contact.A;
            Collider2D b = contact.B;
            if (a != null && b != null)
            {
                Send(a, b, message);
                if (a != null && b != null)
                {
                    Send(b, a, message);
                }
                return;
            }
            // One side is gone: only the other one hears of the exit.
            if (a != null)
            {
                Send(a, b, message);
            }
            else if (b != null)
            {
                Send(b, a, message);
            }
        }

        /// <summary>Sends the message to the behaviours of the collider's object and of its body's object (disabled ones too, as Unity does; a coroutine message runs as one).</summary>
        private static void Send(Collider2D receiver, Collider2D other, string message)
        {
            GameObject target = receiver.gameObject;
            Deliver(target, other, message);
            Rigidbody2D body = receiver.attachedRigidbody;
            if (body != null && body.gameObject != target)
            {
                Deliver(body.gameObject, other, message);
            }
        }

        private static void Deliver(GameObject target, Collider2D other, string message)
        {
            if (target == null)
            {
                return;
            }
            foreach (MonoBehaviour behaviour in target.GetComponents<MonoBehaviour>())
            {
                if (behaviour != null)
                {
                    Lifecycle.SendMessageTo(behaviour, message, other);
                }
            }
        }
    }

    public struct RaycastHit2D
    {
        private readonly Collider2D m_Collider;

        internal RaycastHit2D(Collider2D collider, Vector2 point, Vector2 normal, float distance, float fraction)
        {
            m_Collider = collider;
            this.point = point;
            this.normal = normal;
            this.distance = distance;
            this.fraction = fraction;
        }

        public Collider2D collider => m_Collider;
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public float fraction { get; set; }
        public Transform transform => m_Collider != null ? m_Collider.transform : null;

        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit.m_Collider != null;
        }
    }

    public struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public LayerMask layerMask;

        public void SetLayerMask(LayerMask mask)
        {
            layerMask = mask;
            useLayerMask = true;
        }

        private static LayerMask AllLayersMask()
        {
            LayerMask mask = new LayerMask();
            mask.value = Physics2D.AllLayers;
            return mask;
        }

        /// <summary>As Unity: a trigger is filtered out unless useTriggers; a collider off the mask is filtered out when useLayerMask.</summary>
        internal bool IsFiltering(Collider2D collider)
        {
            if (!useTriggers && collider.isTrigger)
            {
                return true;
            }
            if (useLayerMask && (layerMask.value & (1 << collider.gameObject.layer)) == 0)
            {
                return true;
            }
            return false;
        }
    }
}

// Stand-in for the Unity engine's physics (UnityEngine.PhysicsModule): Rigidbody, Collider and
// Physics. Forces change velocities at once and nothing is integrated; the world is a flat ground
// at y = 0 that every downward ray hits.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezeRotationY = 32,
        FreezePosition = 14,
        FreezeRotation = 112
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public RigidbodyConstraints constraints { get; set; }
        public Vector3 position
        {
            get => transform.position;
            set
            {
                transform.position = value;
                Debug.Log($"{name} moved to {value}.");
            }
        }

        public Vector3 worldCenterOfMass => position;

        /// <summary>A push at once (Impulse, VelocityChange) is written to the console; a steady one is not.</summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            velocity += Change(force, mode);
            if (mode == ForceMode.Impulse || mode == ForceMode.VelocityChange) Debug.Log($"{name} pushed; velocity {velocity}.");
        }
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => angularVelocity += Change(torque, mode);

        /// <summary>Pushes away from the explosion, lifted by upwardsModifier, fading to nothing at the radius.</summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            var distance = Vector3.Distance(worldCenterOfMass, explosionPosition);
            if (distance > explosionRadius) return;
            var direction = (worldCenterOfMass - (explosionPosition + Vector3.down * upwardsModifier)).normalized;
            AddForce(direction * (explosionForce * (1f - distance / explosionRadius)), mode);
        }

        private Vector3 Change(Vector3 value, ForceMode mode) => mode switch
        {
            ForceMode.Force => value * (Time.fixedDeltaTime / mass),
            ForceMode.Acceleration => value * Time.fixedDeltaTime,
            ForceMode.Impulse => value / mass,
            _ => value
        };
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public Rigidbody attachedRigidbody => gameObject.GetComponentsInParent<Rigidbody>().FirstOrDefault();
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);

        /// <summary>Hits the ground plane y = 0 when the ray goes down from above it within maxDistance.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            var ray = direction.normalized;
            if (ray.y >= 0f || origin.y < 0f || origin.y / -ray.y > maxDistance) return false;
            hitInfo = new RaycastHit { point = origin + ray * (origin.y / -ray.y), distance = origin.y / -ray.y };
            return true;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius) =>
            Object.FindObjectsOfType<Collider>()
                .Where(collider => collider.enabled && Vector3.Distance(collider.transform.position, position) <= radius)
                .ToArray();
    }
}

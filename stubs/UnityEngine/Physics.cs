// Stand-in for UnityEngine physics (Physics, Rigidbody, Collider, BoxCollider, MeshCollider, Collision):
// no simulation runs; queries find nothing, bodies and colliders hold their values and forces change velocity.
using System;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) { return false; }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default(RaycastHit);
            return false;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default(RaycastHit);
            return false;
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default(RaycastHit);
            return false;
        }

        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            return new RaycastHit[0];
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius) { return new Collider[0]; }
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) { return new Collider[0]; }
    }

    public class Rigidbody : Component
    {
        Vector3 m_Velocity, m_AngularVelocity;
        float m_Mass = 1f, m_Drag, m_AngularDrag = 0.05f;

        public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
        public Vector3 angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; } }
        public float mass { get { return m_Mass; } set { m_Mass = Math.Max(1e-7f, value); } }
        public float drag { get { return m_Drag; } set { m_Drag = value; } }
        public float angularDrag { get { return m_AngularDrag; } set { m_AngularDrag = value; } }

        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }

        // The velocity change the force makes over one physics step (Force, Acceleration) or at once (Impulse, VelocityChange).
        public void AddForce(Vector3 force, ForceMode mode)
        {
            // The velocity changes here as soon as the call returns and drag is never applied,
            // whereas Unity applies added forces during its next physics step.
            switch (mode)
            {
                case ForceMode.Force: m_Velocity += force / m_Mass * Time.fixedDeltaTime; break;
                case ForceMode.Acceleration: m_Velocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: m_Velocity += force / m_Mass; break;
                default: m_Velocity += force; break;
            }
        }

        // A force away from the explosion point (lowered by upwardsModifier), fading to nothing at explosionRadius.
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier)
        {
            Vector3 center = explosionPosition - Vector3.up * upwardsModifier;
            Vector3 away = transform.position - center;
            float distance = away.magnitude;
            if (explosionRadius > 0f && distance > explosionRadius) return;
            float falloff = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
            AddForce(away.normalized * explosionForce * falloff, ForceMode.Force);
        }
    }

    public class Collider : Component
    {
        bool m_Enabled = true;
        bool m_IsTrigger;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
    }

    public class BoxCollider : Collider { }

    public class MeshCollider : Collider
    {
        bool m_Convex;

        public bool convex { get { return m_Convex; } set { m_Convex = value; } }
    }

    public class Collision
    {
        internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }
    }
}

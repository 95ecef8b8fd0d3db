// Stand-in for the Unity engine: plain physics (colliders, queries, a rigidbody that falls and rests, contacts).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public abstract class Collider : Component
{
    public bool isTrigger;

    internal Vector3 Center => transform.position;
    internal Rigidbody Body => GetComponentInParent<Rigidbody>();
    internal Transform BodyTransform => (Body ?? (Component)this).transform;
    internal virtual float Radius => 0f;
    internal virtual Vector3[] Cores => new[] { Center };

    public abstract Vector3 ClosestPoint(Vector3 position);

    internal float Distance(Vector3 position) => (position - ClosestPoint(position)).magnitude;

    internal bool Touches(Collider other) => this is BoxCollider
        ? other.Cores.Any(core => Distance(core) <= other.Radius)
        : Cores.Any(core => other.Distance(core) <= Radius);

    protected Vector3 AroundCore(Vector3 core, Vector3 position)
    {
        var offset = position - core;
        return offset.magnitude <= Radius ? position : core + offset.normalized * Radius;
    }
}

public class BoxCollider : Collider
{
    public Vector3 size = new Vector3(1, 1, 1);

    /// <summary>
    /// Only the size field and the transform's position and rotation shape this box; Unity's
    /// BoxCollider also scales with the transform and has a center offset, which this stub lacks.
    /// </summary>
    public override Vector3 ClosestPoint(Vector3 position)
    {
        var local = Quaternion.Inverse(transform.rotation) * (position - Center);
        local = new Vector3(Mathf.Clamp(local.x, -size.x / 2, size.x / 2), Mathf.Clamp(local.y, -size.y / 2, size.y / 2), Mathf.Clamp(local.z, -size.z / 2, size.z / 2));
        return Center + transform.rotation * local;
    }
}

public class SphereCollider : Collider
{
    public float radius = 0.5f;

    internal override float Radius => radius;
    public override Vector3 ClosestPoint(Vector3 position) => AroundCore(Center, position);
}

public class CapsuleCollider : Collider
{
    public float radius = 0.5f;
    public float height = 2f;

    internal override float Radius => radius;
    Vector3 Axis => transform.up * Math.Max(0f, height / 2 - radius);
    internal override Vector3[] Cores => Enumerable.Range(0, 5).Select(i => Center + Axis * (1 - i / 2f)).ToArray();
    internal Vector3 Bottom => Center - Axis;

    public override Vector3 ClosestPoint(Vector3 position)
    {
        var axis = Axis;
        float length = Vector3.Dot(axis, axis);
        float along = length < 1e-8f ? 0f : Mathf.Clamp(Vector3.Dot(position - Center, axis) / length, -1f, 1f);
        return AroundCore(Center + axis * along, position);
    }
}

public class Rigidbody : Component
{
    public bool useGravity = true;
    public Vector3 velocity;
    internal Vector3? target;

    public Vector3 position => transform.position;
    public void AddForce(Vector3 force) => velocity += force * Time.fixedDeltaTime;
    public void MovePosition(Vector3 position) => target = position;
}

public struct RaycastHit
{
    public Vector3 point;
    public float distance;
    public Transform transform;
}

public class Collision
{
    public Collider collider { get; internal set; }
    public Transform transform => collider.BodyTransform;
}

public static class Physics
{
    static readonly HashSet<(Collider, Collider)> contacts = new();

    static Collider[] Colliders(int layerMask) => Engine.world.Where(g => g.activeInHierarchy && (layerMask & (1 << g.layer)) != 0)
        .SelectMany(g => g.GetComponents<Collider>()).ToArray();

    public static bool CheckSphere(Vector3 position, float radius, int layerMask) => OverlapSphere(position, radius, layerMask).Length > 0;

    public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
        Colliders(layerMask).Where(c => c.Distance(position) <= radius).ToArray();

    public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => Raycast(origin, direction, out _, maxDistance, layerMask);

    /// <summary>Marches the ray by each collider's distance; colliders the ray starts inside are skipped.</summary>
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask = ~4)
    {
        hitInfo = new RaycastHit { distance = float.PositiveInfinity };
        direction = direction.normalized;
        foreach (var collider in Colliders(layerMask).Where(c => c.Distance(origin) > 1e-4f))
        {
            float along = 0f;
            // The hit is found by marching at most 200 steps and taking a point within 0.001 of
            // the collider, so point and distance are approximate, where Unity intersects the
            // shape exactly.
            for (int step = 0; step < 200 && along <= Math.Min(maxDistance, hitInfo.distance); step++)
            {
                float distance = collider.Distance(origin + direction * along);
                if (distance < 1e-3f)
                {
                    hitInfo = new RaycastHit { point = origin + direction * along, distance = along, transform = collider.BodyTransform };
                    break;
                }
                along += distance;
            }
        }
        return hitInfo.transform != null;
    }

    /// <summary>Moves the rigidbodies, rests falling ones on what is beneath them, then sends trigger and collision messages.</summary>
    internal static void Step()
    {
        var colliders = Colliders(~0);
        foreach (var body in Engine.world.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Rigidbody>()).Where(b => !b.destroyed).ToArray())
        {
            var position = body.target ?? body.transform.position;
            body.target = null;
            if (body.useGravity)
                body.velocity += new Vector3(0, -9.81f, 0) * Time.fixedDeltaTime;
            body.transform.position = position + body.velocity * Time.fixedDeltaTime;
            // Only a body with gravity and a CapsuleCollider is stopped by what lies below it;
            // other bodies here fall through every collider, unlike Unity, which resolves contacts
            // for any collider shape.
            if (body.useGravity && body.GetComponent<CapsuleCollider>() is CapsuleCollider capsule)
                Rest(body, capsule, colliders);
        }
        foreach (var a in colliders)
            foreach (var b in colliders.Where(b => a.GetHashCode() < b.GetHashCode() && a.Body != b.Body))
            {
                bool touching = a.Touches(b), touched = contacts.Contains((a, b));
                if (touching)
                    contacts.Add((a, b));
                else
                    contacts.Remove((a, b));
                if (a.isTrigger || b.isTrigger)
                {
                    string message = touching ? (touched ? "OnTriggerStay" : "OnTriggerEnter") : touched ? "OnTriggerExit" : null;
                    if (message != null)
                    {
                        Notify(a.gameObject, message, b);
                        Notify(b.gameObject, message, a);
                    }
                }
                else if (touching && !touched)
                {
                    // Only OnCollisionEnter is sent in this stub; Unity also sends OnCollisionStay
                    // and OnCollisionExit.
                    Notify(a.gameObject, "OnCollisionEnter", new Collision { collider = b });
                    Notify(b.gameObject, "OnCollisionEnter", new Collision { collider = a });
                }
            }
        contacts.RemoveWhere(pair => pair.Item1.destroyed || pair.Item2.destroyed);
    }

    static void Notify(GameObject target, string message, object argument)
    {
        foreach (var component in target.GetComponents<MonoBehaviour>())
            if (!component.destroyed)
                Engine.Send(component, message, argument);
    }

    static void Rest(Rigidbody body, CapsuleCollider capsule, Collider[] colliders)
    {
        foreach (var other in colliders.Where(c => !c.isTrigger && c.Body != body))
        {
            var bottom = capsule.Bottom;
            var offset = bottom - other.ClosestPoint(bottom);
            float distance = offset.magnitude;
            // Only a contact from above counts; a body already inside passes through.
            if (distance > 0f && distance < capsule.radius && offset.y >= 0.7f * distance)
            {
                body.transform.position += Vector3.up * ((float)Math.Sqrt(capsule.radius * capsule.radius - offset.x * offset.x - offset.z * offset.z) - offset.y);
                body.velocity.y = Math.Max(0f, body.velocity.y);
            }
        }
    }
}

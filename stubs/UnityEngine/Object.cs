// Stand-in for the Unity engine: objects, components, the transform hierarchy and script attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public class Object
{
    string objectName;
    internal bool destroyed;

    public virtual string name { get => objectName; set => objectName = value; }

    static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
    public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => !IsNull(o);
    public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
    public override int GetHashCode() => base.GetHashCode();

    public static void Destroy(Object obj) => Engine.destroyQueue.Add(obj);
    public static GameObject Instantiate(GameObject original, Transform parent) => Engine.Instantiate(original, parent, null, null, null);
    public static void DontDestroyOnLoad(Object target) => ((GameObject)target).keep = true;
}

public sealed class GameObject : Object
{
    public int layer;
    internal bool activeFlag = true, keep, asset;
    internal readonly List<Component> components = new();
    public Transform transform { get; }

    public GameObject(string name = "GameObject")
    {
        this.name = name;
        transform = new Transform();
        Attach(transform);
        Engine.world.Add(this);
    }

    public bool activeSelf => activeFlag;
    public bool activeInHierarchy => activeFlag && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public void SetActive(bool value)
    {
        if (value == activeFlag)
            return;
        bool was = activeInHierarchy;
        activeFlag = value;
        if (was != activeInHierarchy)
            Engine.Activate(this, value);
    }

    internal void Attach(Component component)
    {
        component.owner = this;
        components.Add(component);
    }

    internal Component AddComponent(Type type)
    {
        var component = (Component)Activator.CreateInstance(type, true);
        Attach(component);
        if (Engine.building == 0 && !asset && activeInHierarchy)
            Engine.Wake(component);
        return component;
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public T[] GetComponents<T>() => components.OfType<T>().ToArray();
}

public class Component : Object
{
    internal GameObject owner;
    internal bool awake, started;

    public GameObject gameObject => owner;
    public Transform transform => owner.transform;
    public override string name { get => owner.name; set => owner.name = value; }

    public T GetComponent<T>() => owner.GetComponent<T>();
    public T[] GetComponents<T>() => owner.GetComponents<T>();

    public T GetComponentInParent<T>()
    {
        for (var t = transform; t != null; t = t.parent)
            if (t.gameObject.GetComponent<T>() is T found)
                return found;
        return default;
    }

    public T GetComponentInChildren<T>()
    {
        if (owner.GetComponent<T>() is T found)
            return found;
        foreach (Transform child in transform)
            if (child.GetComponentInChildren<T>() is T inChild)
                return inChild;
        return default;
    }
}

public class MonoBehaviour : Component
{
    public void StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    public void Invoke(string methodName, float time) => StartCoroutine(InvokeLater(methodName, time));

    IEnumerator InvokeLater(string methodName, float time)
    {
        yield return new WaitForSecondsRealtime(time);
        Engine.Send(this, methodName);
    }
}

public class Transform : Component, IEnumerable
{
    public Vector3 localPosition;
    public Quaternion localRotation = Quaternion.identity;
    Transform parentTransform;
    readonly List<Transform> children = new();

    public Transform parent => parentTransform;
    public Transform GetChild(int index) => children[index];
    public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

    public void SetParent(Transform newParent, bool worldPositionStays = true)
    {
        Vector3 worldPosition = position;
        Quaternion worldRotation = rotation;
        parentTransform?.children.Remove(this);
        parentTransform = newParent;
        newParent?.children.Add(this);
        if (worldPositionStays)
        {
            position = worldPosition;
            rotation = worldRotation;
        }
    }

    public Vector3 position
    {
        get => parentTransform == null ? localPosition : parentTransform.position + parentTransform.rotation * localPosition;
        set => localPosition = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position);
    }

    public Quaternion rotation
    {
        get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
        set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
    }

    public Vector3 localEulerAngles { set => localRotation = Quaternion.Euler(value.x, value.y, value.z); }
    public Vector3 up => rotation * Vector3.up;

    public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers.x, eulers.y, eulers.z);
    public void Translate(Vector3 translation) => position += rotation * translation;
    public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
    public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
    public void LookAt(Vector3 worldPosition, Vector3 worldUp) => rotation = Quaternion.LookRotation(worldPosition - position, worldUp);
}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
}

public sealed class WaitForEndOfFrame { }

public sealed class WaitForFixedUpdate { }

public sealed class WaitForSecondsRealtime
{
    internal readonly float seconds;
    public WaitForSecondsRealtime(float time) => seconds = time;
}

[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
[AttributeUsage(AttributeTargets.Field)] public sealed class SpaceAttribute : Attribute { }

[AttributeUsage(AttributeTargets.Field)]
public sealed class RangeAttribute : Attribute
{
    public RangeAttribute(float min, float max) { }
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class CreateAssetMenuAttribute : Attribute
{
    public string menuName { get; set; }
}

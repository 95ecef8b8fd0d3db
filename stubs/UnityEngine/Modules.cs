// Stand-in for the Unity engine: scene loading, persistent events, UI, TextMesh Pro and the nav agent.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    public enum LoadSceneMode { Single }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Swaps in the host's scene at the end of the frame.</summary>
        public static void LoadScene(int sceneBuildIndex) => Engine.pendingScene = sceneBuildIndex;

        internal static void Loaded(int index)
        {
            foreach (var handler in sceneLoaded?.GetInvocationList() ?? new Delegate[0])
                Engine.Call(handler.Method, handler.Target, new object[] { new Scene { buildIndex = index }, LoadSceneMode.Single });
        }
    }
}

namespace UnityEngine.Events
{
    /// <summary>Calls kept as target and method name, as the editor keeps them, so that a copy calls its own objects.</summary>
    [Serializable]
    public class UnityEvent
    {
        public List<PersistentCall> calls = new();

        public void AddPersistentCall(Object target, string methodName, object argument = null) =>
            calls.Add(new PersistentCall { target = target, methodName = methodName, argument = argument });

        public void Invoke()
        {
            foreach (var call in calls.ToArray())
            {
                var types = call.argument == null ? Type.EmptyTypes : new[] { call.argument.GetType() };
                Engine.Call(call.target.GetType().GetMethod(call.methodName, types), call.target, call.argument == null ? null : new[] { call.argument });
            }
        }
    }

    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public object argument;
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = "";
    }

    public class Button : Component
    {
        public UnityEvent onClick = new();
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.Component
    {
        public string text = "";
    }

    public class TMP_InputField : UnityEngine.Component
    {
        public string text = "";
        public UnityEvent onEndEdit = new();
    }
}

namespace UnityEngine.AI
{
    public class NavMeshAgent : Component
    {
        public float speed = 3.5f;
        Vector3? destination;

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            return true;
        }

        void Update()
        {
            if (destination is Vector3 target)
            {
                var offset = new Vector3(target.x - transform.position.x, 0, target.z - transform.position.z);
                float step = speed * Time.deltaTime;
                transform.position += offset.magnitude <= step ? offset : offset.normalized * step;
            }
        }
    }
}

// Stand-in for the rest of the Unity engine that the scripts touch: Time, Debug (to standard error),
// Resources (prefabs the scene code registers), Application, the inspector attributes, Animator and
// Animation (parameters and state, no clips), AudioSource (no sound), Camera (world maps to screen one
// to one), Input, colliders, Gizmos, JsonUtility and the immediate-mode GUILayout.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float time => EngineLoop.time;
        /// <summary>
        /// fixedTime equals time here, while in Unity it advances in whole fixed-timestep steps.
        /// </summary>
        public static float fixedTime => EngineLoop.time;
        public static float deltaTime => EngineLoop.deltaTime;
        public static int frameCount => EngineLoop.frameCount;
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }

        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine("Exception: " + exception);
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        /// <summary>
        /// Registers a prefab under the name the scripts load it by.
        /// </summary>
        public static void Register(string path, Object asset)
        {
            assets[path] = EngineLoop.MakePrefab(asset);
        }

        internal static void Clear()
        {
            assets.Clear();
        }

        public static Object Load(string path)
        {
            assets.TryGetValue(path, out Object asset);
            return asset;
        }

        public static T Load<T>(string path) where T : Object
        {
            Object asset = Load(path);
            if (asset is GameObject go && !typeof(GameObject).IsAssignableFrom(typeof(T)))
            {
                return go.GetComponent<T>();
            }
            return asset as T;
        }
    }

    public enum RuntimePlatform
    {
        LinuxPlayer,
        WebGLPlayer
    }

    public static class Application
    {
        /// <summary>
        /// This is always LinuxPlayer, unlike Unity, which reports the platform the player is
        /// running on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type type;

        public RequireComponent(Type type)
        {
            this.type = type;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetInteger(string name, int value) => parameters[name] = value;
        /// <summary>
        /// A trigger stays true here because nothing consumes it, unlike in Unity's state machine.
        /// </summary>
        public void SetTrigger(string name) => parameters[name] = true;
    }

    public struct AnimatorStateInfo
    {
    }

    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }

    public class AnimationState
    {
        public float speed = 1f;
    }

    public class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        string playing;

        public AnimationState this[string name]
        {
            get
            {
                // An unknown name gets a new state here, where Unity returns null.
                if (!states.TryGetValue(name, out AnimationState state))
                {
                    states[name] = state = new AnimationState();
                }
                return state;
            }
        }

        public bool isPlaying => playing != null;

        public bool Play(string name)
        {
            playing = name;
            // This always returns true, and isPlaying stays true until Stop. Unity returns false
            // for a clip it lacks, and its isPlaying ends when the clip ends.
            return true;
        }

        public void Stop()
        {
            playing = null;
        }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public bool mute;

        public void PlayOneShot(AudioClip clip)
        {
        }
    }

    public class Sprite : Object
    {
    }

    public class Collider : Component
    {
    }

    public class MeshCollider : Collider
    {
    }

    public class Camera : Behaviour
    {
        public static Camera main => GameObject.FindWithTag("MainCamera")?.GetComponent<Camera>();

        public Vector3 WorldToScreenPoint(Vector3 position) => position;

        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }

    public static class Input
    {
        public static Vector3 mousePosition;
    }

    public static class Gizmos
    {
        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Newtonsoft.Json writes public properties and skips private [SerializeField] fields,
        /// unlike Unity's JsonUtility, which writes only serialized fields.
        /// </summary>
        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj);
    }

    /// <summary>
    /// Immediate-mode GUI: each frame's OnGUI items are kept for the console's `screen`, and a
    /// console `gui LABEL` makes that label's Button call answer true once.
    /// </summary>
    public static class GUILayout
    {
        static List<string> building = new List<string>();
        static List<string> shown = new List<string>();
        static string pressed;

        public static IReadOnlyList<string> Items => shown;

        internal static void Clear()
        {
            building.Clear();
            shown = new List<string>();
            pressed = null;
        }

        internal static void Press(string label)
        {
            pressed = label;
        }

        internal static void BeginFrame()
        {
            building = new List<string>();
        }

        internal static void EndFrame()
        {
            shown = building;
        }

        public static bool Button(string text)
        {
            building.Add($"[gui button] {text}");
            if (pressed == text)
            {
                pressed = null;
                return true;
            }
            return false;
        }

        public static void Label(string text)
        {
            building.Add($"[gui label] {text}");
        }

        public static void Box(string text)
        {
            building.Add($"[gui box] {text}");
        }

        public static string TextField(string text)
        {
            building.Add($"[gui field] {text}");
            // This returns the text unchanged, so nothing can be typed into it, unlike Unity's
            // field, which returns the edited string.
            return text;
        }

        public static void BeginHorizontal()
        {
        }

        public static void EndHorizontal()
        {
        }
    }
}

/*
 * Stand-in for the Unity engine (Unity cannot run here): UI components, events, scenes and the
 * web helper the scripts call. The host wires each control's event to the method it drives.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke() { foreach (UnityAction call in calls.ToArray()) call(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in calls.ToArray()) call(arg0); }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Component { public Color color = Color.white; }
    public class Text : Graphic { public string text = ""; public int fontSize = 14; }
    public class Image : Graphic { public Sprite sprite; }
    public class Button : Component { public UnityEvent onClick = new UnityEvent(); }
    public class VerticalLayoutGroup : Component { public float spacing; }
    public class GridLayoutGroup : Component { public Vector2 cellSize, spacing; }

    public class Slider : Component
    {
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();
        float m_Value;
        /// <summary>A new value is sent to onValueChanged, as in Unity.</summary>
        public float value
        {
            get => m_Value;
            // The value is stored as given, with no clamping or rounding, where Unity's Slider
            // keeps it between minValue and maxValue and rounds it when wholeNumbers is set.
            set
            {
                if (m_Value == value) return;
                m_Value = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class InputField : Component
    {
        public string text = "";
        public UnityEvent<string> onEndEdit = new UnityEvent<string>();
    }

    public class Dropdown : Component
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }
        public List<OptionData> options = new List<OptionData>();
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();
        int m_Value;
        public int value
        {
            get => m_Value;
            // No clamping here either, unlike Unity's Dropdown, which keeps the value within the
            // option indices and refreshes its shown caption.
            set
            {
                if (m_Value == value) return;
                m_Value = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}

namespace UnityEngine.Networking
{
    public static class UnityWebRequest
    {
        public static string EscapeURL(string s) => Uri.EscapeDataString(s);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
        public int buildIndex;
    }

    public static class SceneManager
    {
        static readonly List<(string name, Action build)> buildList = new List<(string, Action)>();
        static int active = -1, pending = -1;

        /// <summary>The host gives the scenes in build order, each with the code that builds it.</summary>
        public static void AddToBuild(string name, Action build) => buildList.Add((name, build));
        public static int sceneCountInBuildSettings => buildList.Count;
        public static Scene GetActiveScene() => new Scene { name = active < 0 ? "" : buildList[active].name, buildIndex = active };
        public static void LoadScene(int buildIndex) => pending = buildIndex;
        /// <summary>
        /// A name not in the build list gives -1, so the request is silently dropped and the
        /// current scene stays, where Unity logs an error.
        /// </summary>
        public static void LoadScene(string name) => pending = buildList.FindIndex(s => s.name == name);

        /// <summary>At the end of the frame: the roots not kept go, the next scene is built and woken.</summary>
        internal static void LoadPending()
        {
            if (pending < 0) return;
            active = pending;
            pending = -1;
            foreach (GameObject root in EngineLoop.roots.ToArray()) if (!root.keep) EngineLoop.DestroyNow(root);
            EngineLoop.loadingScene = true;
            try { buildList[active].build(); }
            finally { EngineLoop.loadingScene = false; }
            foreach (GameObject root in EngineLoop.roots.ToArray()) EngineLoop.AwakeTree(root);
        }

        internal static void Reset()
        {
            buildList.Clear();
            active = pending = -1;
        }
    }
}

// Stand-in for the Unity engine: only the members the scripts call, and Host, the engine's part
// (clears the scene, runs frames). No renderer.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine {
  public enum KeyCode { LeftControl }
  public enum RuntimePlatform { LinuxEditor, Android }

  // One scene, one main thread; the state is global, as Unity's is.
  public static class Host {
    public static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
    internal static readonly List<GameObject> objects = new List<GameObject>();
    internal static readonly List<MonoBehaviour> pendingStarts = new List<MonoBehaviour>();
    static readonly List<Coroutine> coroutines = new List<Coroutine>();
    static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
    internal static Thread mainThread;

    // The calling thread becomes the main thread, with a synchronization context that runs what is
    // posted to it in the next frame, as Unity's does.
    public static void NewScene() {
      objects.Clear();
      pendingStarts.Clear();
      coroutines.Clear();
      posted.Clear();
      keysHeld.Clear();
      Time.time = 0;
      mainThread = Thread.CurrentThread;
      SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
    }

    public static void Frame() {
      // Time advances by a fixed 1/30 s for each frame, not by the clock as Unity's does.
      Time.time += 1f / 30;
      var starts = pendingStarts.ToList();
      pendingStarts.Clear();
      starts.ForEach(behaviour => behaviour.Call("Start"));
      while (posted.TryDequeue(out var action)) {
        action();
      }
      coroutines.ToList().ForEach(c => c.Step());
      coroutines.RemoveAll(c => c.done);
    }

    internal static Coroutine StartCoroutine(IEnumerator routine) {
      var coroutine = new Coroutine { routine = routine };
      coroutine.Step();
      coroutines.Add(coroutine);
      return coroutine;
    }

    class MainThreadContext : SynchronizationContext {
      public override void Post(SendOrPostCallback callback, object state) => posted.Enqueue(() => callback(state));
    }
  }

  public class Coroutine {
    internal IEnumerator routine;
    internal bool done;
    Coroutine waitFor;

    // Moves on unless it waits for a coroutine that has not ended; an exception is logged and ends
    // this coroutine alone.
    internal void Step() {
      if (done || waitFor is { done: false }) {
        return;
      }
      try {
        done = !routine.MoveNext();
        // Any yielded value other than a Coroutine waits exactly one frame here, whereas Unity
        // honours WaitForSeconds and its other yield instructions.
        waitFor = routine.Current as Coroutine;
      }
      catch (Exception e) {
        done = true;
        Debug.LogError(e);
      }
    }
  }

  public class GameObject {
    readonly List<Component> components = new List<Component>();
    public string name;
    public bool activeSelf { get; private set; } = true;
    public Transform transform { get; }

    public GameObject(string name) {
      this.name = name;
      transform = new Transform { gameObject = this };
      Host.objects.Add(this);
    }

    bool activeInHierarchy => activeSelf && (transform.parent?.gameObject.activeInHierarchy ?? true);

    /// <summary>
    /// Unlike Unity's Find, a name containing '/' is not read as a path through the hierarchy.
    /// </summary>
    public static GameObject Find(string name) => Host.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);

    public void SetActive(bool value) {
      if (Thread.CurrentThread != Host.mainThread) {
        throw new InvalidOperationException("SetActive can only be called from the main thread.");
      }
      activeSelf = value;
    }

    // Awake runs at once and Start at the next frame.
    public T AddComponent<T>() where T : Component, new() {
      var component = new T { gameObject = this };
      components.Add(component);
      if (component is MonoBehaviour behaviour) {
        // Awake runs even when the GameObject is inactive, whereas Unity holds it back until the
        // object is activated.
        behaviour.Call("Awake");
        Host.pendingStarts.Add(behaviour);
      }
      return component;
    }

    public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();
  }

  public class Component {
    public GameObject gameObject { get; internal set; }
    public string name => gameObject.name;
    public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
  }

  // Enumerates its children in order.
  public class Transform : Component, IEnumerable {
    readonly List<Transform> children = new List<Transform>();
    internal Transform parent;

    public void SetParent(Transform newParent) {
      parent?.children.Remove(this);
      parent = newParent;
      newParent?.children.Add(this);
    }

    public IEnumerator GetEnumerator() => children.GetEnumerator();
  }

  public class MonoBehaviour : Component {
    public Coroutine StartCoroutine(IEnumerator routine) => Host.StartCoroutine(routine);

    // Messages are called by name, private or not.
    internal void Call(string message) => GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
  }

  public record struct Color(float r, float g, float b, float a = 1f) {
    public static Color Lerp(Color from, Color to, float t) {
      t = Math.Clamp(t, 0f, 1f);
      return new Color(from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t, from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t);
    }
  }

  public static class ColorUtility {
    public static string ToHtmlStringRGB(Color color) => string.Concat(new[] { color.r, color.g, color.b }.Select(v => ((int)Math.Round(Math.Clamp(v, 0f, 1f) * 255)).ToString("X2")));

    // Takes "#RRGGBB" and "#RRGGBBAA".
    public static bool TryParseHtmlString(string html, out Color color) {
      color = default;
      // Unity also accepts #RGB, #RGBA and colour names such as red; in this stub those give
      // false.
      if (html?.Length is not (7 or 9) || html[0] != '#' || !uint.TryParse(html.AsSpan(1), NumberStyles.AllowHexSpecifier, null, out var value)) {
        return false;
      }
      value = html.Length == 7 ? value << 8 | 0xFF : value;
      color = new Color((value >> 24) / 255f, (value >> 16 & 0xFF) / 255f, (value >> 8 & 0xFF) / 255f, (value & 0xFF) / 255f);
      return true;
    }
  }

  public class Texture { public string name; }

  public static class Debug {
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogWarning(object message) => Log("Warning: " + message);
    public static void LogError(object message) => Log("Error: " + message);
    public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
  }

  // This stand-in plays the Editor's part.
  public static class Application {
    public static bool isEditor => true;
    /// <summary>
    /// A fixed value, whereas Unity returns the version set in the player settings.
    /// </summary>
    public static string version => "2.30";
    public static RuntimePlatform platform => RuntimePlatform.LinuxEditor;
    public static string persistentDataPath { get; set; }
  }

  public static class Input { public static bool GetKey(KeyCode key) => Host.keysHeld.Contains(key); }
  public static class Time { public static float time { get; internal set; } }
  public static class GUIUtility { public static string systemCopyBuffer { get; set; } }
}

namespace UnityEngine.UI {
  public class Image : Component { public Color color; }
  public class RawImage : Component { public Texture texture; }
  public class Button : Component { public bool interactable = true; }
  public class Text : Component { public string text; public bool supportRichText = true; }
}

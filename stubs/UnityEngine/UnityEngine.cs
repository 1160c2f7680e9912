// Stand-in for the Unity engine (UnityEngine): the objects, components, application and Java bridge
// that the scripts use, run as plain .NET objects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using StbImageSharp;

namespace UnityEngine {
  public class Object {
    /// <summary>Nothing holds engine resources here, so there is nothing to release.</summary>
    public static void Destroy(Object obj) { }
  }

  public struct Vector3 {
    public static readonly Vector3 zero = new Vector3(0, 0, 0), one = new Vector3(1, 1, 1);

    public readonly float x, y, z;
    public Vector3(float x, float y, float z) {
      this.x = x;
      this.y = y;
      this.z = z;
    }
  }

  public class Transform {
    public Transform parent;
    public Vector3 localScale = Vector3.one;
  }

  /// <summary>As the host does, an object calls OnEnable of its components when they become active.</summary>
  public class GameObject : Object {
    readonly List<Component> components = new List<Component>();
    public readonly Transform transform = new Transform();
    public bool activeSelf { get; private set; } = true;

    public A AddComponent<A>() where A : Component, new() {
      var c = new A {gameObject = this};
      components.Add(c);
      if (activeSelf) enable(c);
      return c;
    }

    public void SetActive(bool value) {
      var wasActive = activeSelf;
      activeSelf = value;
      if (value && !wasActive) components.ForEach(enable);
    }

    static void enable(Component c) =>
      c.GetType().GetMethod("OnEnable", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
        ?.Invoke(c, null);
  }

  public class Component : Object {
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
  }

  public class Behaviour : Component { }
  public class MonoBehaviour : Behaviour { }
  public class Canvas : Behaviour { }

  [AttributeUsage(AttributeTargets.Field)]
  public class SerializeField : Attribute { }

  public class Texture2D : Object {
    public int width { get; private set; }
    public int height { get; private set; }

    public Texture2D(int width, int height) {
      this.width = width;
      this.height = height;
    }

    /// <summary>Decodes PNG or JPEG bytes and takes the image's size; false when they don't decode.</summary>
    public bool LoadImage(byte[] data, bool markNonReadable) {
      try {
        var image = ImageResult.FromMemory(data);
        width = image.Width;
        height = image.Height;
        return true;
      }
      catch (Exception) {
        return false;
      }
    }
  }

  public enum RuntimePlatform { LinuxPlayer, Android }

  public static class Application {
    /// <summary>The stand-in runs as a Linux player; set it to Android to take the Android paths.</summary>
    public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;

    static readonly string folder = Path.Combine(Path.GetTempPath(), "unity-standin");
    public static string persistentDataPath => Path.Combine(folder, "persistent");
    public static string temporaryCachePath => Path.Combine(folder, "cache");

    public static void OpenURL(string url) => Console.WriteLine($"Application.OpenURL: {url}");
  }

  public class WWWForm {
    internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
    public void AddField(string name, string value) => fields.Add(new KeyValuePair<string, string>(name, value));
  }

  /// <summary>There is no Java here: each Java call is printed instead of made.</summary>
  public class AndroidJavaObject {
    protected readonly string className;

    public AndroidJavaObject(string className) { this.className = className; }

    protected void print(string member, object[] args = null) =>
      Console.WriteLine($"Java: {className}.{member}" + (args == null ? "" : $"({string.Join(", ", args)})"));

    public override string ToString() => className;
  }

  public class AndroidJavaClass : AndroidJavaObject {
    public AndroidJavaClass(string className) : base(className) { }

    public void CallStatic(string methodName, params object[] args) => print(methodName, args);

    public A GetStatic<A>(string fieldName) {
      print(fieldName);
      return typeof(A) == typeof(AndroidJavaObject)
        ? (A) (object) new AndroidJavaObject($"{className}.{fieldName}")
        : default;
    }
  }

  /// <summary>The native side calls a proxy's methods by name through Invoke.</summary>
  public class AndroidJavaProxy {
    public readonly string javaInterface;
    public AndroidJavaProxy(string javaInterface) { this.javaInterface = javaInterface; }

    public virtual AndroidJavaObject Invoke(string methodName, object[] args) {
      GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
        .First(m => m.Name == methodName && m.GetParameters().Length == args.Length)
        .Invoke(this, args);
      return null;
    }
  }
}

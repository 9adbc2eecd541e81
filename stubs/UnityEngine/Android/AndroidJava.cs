// Stand-in for Unity's Android bridge (AndroidJavaObject, AndroidJavaClass): answers as a device without the called Java feature would, with default values and blank objects; nothing is thrown.
using System;

namespace UnityEngine {
  public delegate void AndroidJavaRunnable();

  public sealed class AndroidJavaException : Exception {
  }

  public class AndroidJavaObject : IDisposable {
    readonly string className;
    public AndroidJavaObject(string className, params object[] args) { this.className = className; }

    /// <summary>For tests only: plays a device that has a feature, answering (class, method, args); null keeps the default answer.</summary>
    public static Func<string, string, object[], object> Device;

    /// <summary>A Java result: the test device's, else a blank object for an object type, else the type's default.</summary>
    T Answer<T>(string name, object[] args) {
      var answer = Device?.Invoke(className, name, args);
      if (answer != null) return (T)answer;
      if (typeof(AndroidJavaObject).IsAssignableFrom(typeof(T))) return (T)(object)new AndroidJavaObject(name);
      return default(T);
    }

    public void Call(string methodName, params object[] args) { Answer<object>(methodName, args); }
    public T Call<T>(string methodName, params object[] args) { return Answer<T>(methodName, args); }
    /// <summary>Static Java calls with arguments the game made (a plug-in told to copy, notify...); printed as the Player runs.</summary>
    public static readonly System.Collections.Generic.List<string> staticCalls = new System.Collections.Generic.List<string>();
    public void CallStatic(string methodName, params object[] args) {
      if (args.Length > 0) {
        staticCalls.Add(className + "." + methodName + "(" + string.Join(", ", args) + ")");
        Console.Out.WriteLine("[Android] " + staticCalls[staticCalls.Count - 1]);
      }
      Answer<object>(methodName, args);
    }
    public T CallStatic<T>(string methodName, params object[] args) { return Answer<T>(methodName, args); }
    public T GetStatic<T>(string fieldName) { return Answer<T>(className + "." + fieldName, null); }
    public void Dispose() { }
  }

  public class AndroidJavaClass : AndroidJavaObject {
    public AndroidJavaClass(string className) : base(className) { }
  }
}

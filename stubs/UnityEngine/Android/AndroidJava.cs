// Stand-in for Unity's Android bridge (AndroidJavaObject, AndroidJavaClass): answers as a device without the called Java feature would, with default values and blank objects; nothing is thrown.
using System;

namespace UnityEngine {
  public delegate void AndroidJavaRunnable();

  public sealed class AndroidJavaException : Exception {
    public AndroidJavaException(string message) : base(message) { }
  }

  public class AndroidJavaObject : IDisposable {
    readonly string className;
    public AndroidJavaObject(string className, params object[] args) { this.className = className; }

    /// <summary>A Java result: a blank object for an object type, else the type's default.</summary>
    static T Answer<T>(string name) {
      if (typeof(AndroidJavaObject).IsAssignableFrom(typeof(T))) return (T)(object)new AndroidJavaObject(name);
      return default(T);
    }

    public void Call(string methodName, params object[] args) { }
    public T Call<T>(string methodName, params object[] args) { return Answer<T>(methodName); }
    /// <summary>Static Java calls with arguments the game made (a plug-in told to copy, notify...); printed as the Player runs.</summary>
    public static readonly System.Collections.Generic.List<string> staticCalls = new System.Collections.Generic.List<string>();
    public void CallStatic(string methodName, params object[] args) {
      if (args.Length == 0) return;
      staticCalls.Add(className + "." + methodName + "(" + string.Join(", ", args) + ")");
      Console.Out.WriteLine("[Android] " + staticCalls[staticCalls.Count - 1]);
    }
    public T CallStatic<T>(string methodName, params object[] args) { return Answer<T>(methodName); }
    public T GetStatic<T>(string fieldName) { return Answer<T>(className + "." + fieldName); }
    public void Dispose() { }
  }

  public class AndroidJavaClass : AndroidJavaObject {
    public AndroidJavaClass(string className) : base(className) { }
  }
}

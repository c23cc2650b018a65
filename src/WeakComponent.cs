/*
 * WeakUnityObject weakly references a DisposeableUnityObject wrapper around a Unity object. It
 * adds null-tolerant Get and Exists helpers, implicit conversions, equality by wrapped object, and
 * true/false operators for use in conditions. Disposing or finalizing either class hands the
 * wrapped object to Clocks.Call for DestroyImmediate and clears the reference. The wrapper created
 * in the constructor is held only weakly, so it may be collected at any time; Get then returns
 * null, and the wrapper's finalizer schedules destruction of the object.
 */
using System;
using UnityEngine;
using JetBrains.Annotations;

public sealed class WeakUnityObject<T> : WeakReference, IDisposable
  where T : UnityEngine.Object
{
  public WeakUnityObject(T _value): base(new DisposeableUnityObject<T>(_value))
  {
  }

  [CanBeNull]
  public T Get()
  {
    // The wrapper's implicit conversion turns a collected or missing wrapper into null.
    return Target as DisposeableUnityObject<T>;
  }

  public bool Exists()
  {
    // Casting null to T makes this use UnityEngine.Object equality, which also treats destroyed
    // objects as null.
    return Get() != (T) null;
  }

  [CanBeNull]
  public static T Get(WeakUnityObject<T> _ref)
  {
    return ReferenceEquals(_ref, null) ? null : _ref.Get();
  }

  public static bool Exists(WeakUnityObject<T> _ref)
  {
    return Get(_ref) != (T)null;
  }

  public void Set(T _value)
  {
    // Reuses a live wrapper; if it has been collected, a new one is created.
    var dispObj = Target as DisposeableUnityObject<T>;
    if (dispObj != null)
      dispObj.Ref = _value;
    else
      Target = new DisposeableUnityObject<T> {Ref = _value};
  }

  public static implicit operator T(WeakUnityObject<T> _ref)
  {
    return _ref.Get();
  }

  public static implicit operator WeakUnityObject<T>(T _value)
  {
    return new WeakUnityObject<T>(_value);
  }

  public override bool Equals(object obj)
  {
    return this == obj;
  }

  public static bool operator ==(WeakUnityObject<T> f1, object f2)
  {
    if (ReferenceEquals(f1, f2))
      return true;
    // Equal only when f2 is another WeakUnityObject holding the same Unity object.
    return f2 is WeakUnityObject<T> comp && f1 == comp;
  }


  public static bool operator !=(WeakUnityObject<T> f1, object f2)
  {
    return !(f1 == f2);
  }

  public static bool operator ==(object f1, WeakUnityObject<T> f2)
  {
    return f2 == f1;
  }

  public static bool operator !=(object f1, WeakUnityObject<T> f2)
  {
    return f2 != f1;
  }


  public static bool operator ==(WeakUnityObject<T> f1, WeakUnityObject<T> f2)
  {
    if (ReferenceEquals(f1, f2))
      return true;
    // Two references whose objects are both gone compare equal, since both Get calls return null.
    return Get(f1) == Get(f2);
  }

  public static bool operator !=(WeakUnityObject<T> f1, WeakUnityObject<T> f2)
  {
    return !(f1 == f2);
  }

  public static bool operator true(WeakUnityObject<T> _ref)
  {
    return Exists(_ref);
  }

  public static bool operator false(WeakUnityObject<T> _ref)
  {
    return !Exists(_ref);
  }

  public override int GetHashCode()
  {
    var obj = Get();
    // -1 stands for no live object.
    return obj != (T) null ? obj.GetHashCode() : -1;
  }

  private void ReleaseUnmanagedResources()
  {
    var disp = Target as DisposeableUnityObject<T>;
    if (disp == null) return;
    disp.Dispose();
  }

  public void Dispose()
  {
    ReleaseUnmanagedResources();
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// Runs only when Dispose was never called, because Dispose suppresses finalization.
  /// </summary>
  ~WeakUnityObject()
  {
    ReleaseUnmanagedResources();
  }
}

public class DisposeableUnityObject<T> : IDisposable
  where T : UnityEngine.Object
{
  public T Ref;

  public DisposeableUnityObject()
  {
  }

  public DisposeableUnityObject(T _value)
  {
    Ref = _value;
  }

  private void ReleaseUnmanagedResources()
  {
    // Nothing to do when the reference is already cleared or the object destroyed.
    if (Ref == (T) null) return;
    // Copied to a local so the deferred call still has the object after Ref is cleared below.
    var obj = Ref;
    Mimenia.SDK.Tools.Clocks.Call(()=>GameObject.DestroyImmediate(obj));
    Ref = null;
  }

  public void Dispose()
  {
    ReleaseUnmanagedResources();
    GC.SuppressFinalize(this);
  }

  ~DisposeableUnityObject()
  {
    ReleaseUnmanagedResources();
  }

  public static implicit operator T(DisposeableUnityObject<T> _wrapper)
  {
    return _wrapper == null ? null : _wrapper.Ref;
  }

  public static implicit operator DisposeableUnityObject<T>(T _value)
  {
    // A null value converts to a null wrapper rather than an empty one.
    return _value != null ? new DisposeableUnityObject<T> { Ref = _value } : null;
  }
}

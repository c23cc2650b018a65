/*
 * Null-tolerant helpers that the scripts call as extension methods. The Execute overloads invoke a
 * delegate only when it is not null, and TryExecute runs each handler of a multicast delegate on
 * its own, so one handler that throws does not stop the rest. The coroutine helpers run an action
 * after a delay or replace a routine whose handle the caller keeps. Cast, GetOrDefault, Get, First
 * and GetRandom give a default for missing or unconvertible input instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using UnityEngine;

/// <summary>
/// Helpers that the game's scripts call as extension methods.
/// </summary>
public static class Extensions
{
    public static void Execute(this Action _action)
    {
        // An event with no subscribers is null, and invoking it would throw
        // NullReferenceException, so raising it this way does nothing when nobody listens.
        if (_action != null) _action();
    }

    public static void Execute<T>(this Action<T> _action, T _a)
    {
        if (_action != null) _action(_a);
    }

    public static void Execute<T1, T2>(this Action<T1, T2> _action, T1 _a, T2 _b)
    {
        if (_action != null) _action(_a, _b);
    }

    public static void Execute<T1, T2, T3>(this Action<T1, T2, T3> _action, T1 _a, T2 _b, T3 _c)
    {
        if (_action != null) _action(_a, _b, _c);
    }

    public static void Execute<T1, T2, T3, T4>(this Action<T1, T2, T3, T4> _action, T1 _a, T2 _b, T3 _c, T4 _d)
    {
        if (_action != null) _action(_a, _b, _c, _d);
    }

    /// <summary>
    /// Calls every handler even when one throws, and returns the collected errors (null when none).
    /// </summary>
    public static string TryExecute<T1, T2>(this Action<T1, T2> _action, T1 _a, T2 _b)
    {
        if (_action == null)
            return null;
        StringBuilder errors = null;
        // Invoking _action directly would stop at the first exception and skip the later handlers,
        // so the invocation list is walked one handler at a time.
        foreach (Action<T1, T2> handler in _action.GetInvocationList())
        {
            try
            {
                handler(_a, _b);
            }
            catch (Exception e)
            {
                (errors ??= new StringBuilder()).AppendLine(handler.Method.DeclaringType + "." + handler.Method.Name + ": " + e);
            }
        }
        // The builder is only made on the first failure, so null means every handler ran without
        // throwing; each failure adds one line of the form "DeclaringType.Method: exception".
        return errors?.ToString();
    }

    public static Coroutine CallTimeout(this MonoBehaviour _owner, Action _action, float _seconds)
    {
        return _owner.StartCoroutine(CallTimeoutRoutine(_action, _seconds));
    }

    private static IEnumerator CallTimeoutRoutine(Action _action, float _seconds)
    {
        // The coroutine belongs to _owner, so if the owner's GameObject is deactivated or
        // destroyed before the wait ends, the action never runs.
        yield return new WaitForSeconds(_seconds);
        _action.Execute();
    }

    /// <summary>
    /// Stops the coroutine kept in _routine, if any, and keeps the new one there.
    /// </summary>
    public static Coroutine StartCoroutine(this MonoBehaviour _owner, IEnumerator _routine, ref Coroutine _running)
    {
        // Stopping the old routine first keeps at most one routine per slot, and through ref the
        // caller's field holds the new handle.
        if (_running != null)
            _owner.StopCoroutine(_running);
        _running = _owner.StartCoroutine(_routine);
        return _running;
    }

    public static T Cast<T>(this object _value, T _default = default(T))
    {
        if (_value == null)
            return _default;
        if (_value is T direct)
            return direct;
        try
        {
            Type type = typeof(T);
            if (type.IsEnum)
            {
                // Strings are parsed by member name, for example "Currency" into
                // ItemCategory.Currency; an unknown name throws inside the try and gives _default.
                if (_value is string s)
                    return (T) Enum.Parse(type, s);
                // A number goes through Int64, so 3 or 3L becomes the member whose value is 3.
                return (T) Enum.ToObject(type, Convert.ToInt64(_value, CultureInfo.InvariantCulture));
            }
            // InvariantCulture makes "1.5" parse the same whatever the device locale; format, cast
            // and overflow errors all fall to _default.
            return (T) Convert.ChangeType(_value, type, CultureInfo.InvariantCulture);
        }
        catch (Exception)
        {
            return _default;
        }
    }

    public static T GetStaticFieldValue<T>(this Type _type, string _name)
    {
        // With DeclaredOnly, GetField sees only one type's own fields, so the loop climbs the base
        // types and the most derived declaration wins.
        for (Type type = _type; type != null; type = type.BaseType)
        {
            FieldInfo field = type.GetField(_name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (field != null)
                return (T) field.GetValue(null);
        }
        return default(T);
    }

    public static bool IsInRange(this ICollection _collection, int _index)
    {
        return _collection != null && _index >= 0 && _index < _collection.Count;
    }

    public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> _dictionary, TKey _key, TValue _default)
    {
        TValue value;
        // The null-key check is needed because TryGetValue on a Dictionary throws
        // ArgumentNullException for a null key.
        return _dictionary != null && _key != null && _dictionary.TryGetValue(_key, out value) ? value : _default;
    }

    public static int IndexOf<T>(this IList<T> _list, Predicate<T> _match)
    {
        for (int i = 0; i < _list.Count; i++)
        {
            if (_match(_list[i]))
                return i;
        }
        return -1;
    }

    /// <summary> The element at the index, or the default when the index is out of the list </summary>
    public static T Get<T>(this IList<T> _list, int _index, T _default)
    {
        return _list != null && _index >= 0 && _index < _list.Count ? _list[_index] : _default;
    }

    /// <summary> Adds the element unless the list holds it already </summary>
    public static void AddOnce<T>(this List<T> _list, T _item)
    {
        if (!_list.Contains(_item))
            _list.Add(_item);
    }

    public static T First<T>(this IEnumerable<T> _collection) where T : class
    {
        if (_collection != null)
        {
            // Returns on the first element, so an empty or null collection gives null.
            foreach (T item in _collection)
                return item;
        }
        return null;
    }

    public static T GetRandom<T>(this IList<T> _list)
    {
        // The int overload of Random.Range excludes its maximum, so a list of 3 gives index 0, 1
        // or 2.
        return _list == null || _list.Count == 0 ? default(T) : _list[UnityEngine.Random.Range(0, _list.Count)];
    }

    /// <summary> The horizontal part of the vector: (x, z) </summary>
    public static Vector2 xz(this Vector3 _vector)
    {
        return new Vector2(_vector.x, _vector.z);
    }

    /// <summary> The world centre of the box </summary>
    public static Vector3 GetPoint(this BoxCollider _collider)
    {
        return _collider.transform.position;
    }

    /// <summary> A random horizontal offset: x and z between _min and _max, times the scale </summary>
    public static Vector3 RandomXZ(Vector3 _scale, float _min, float _max)
    {
        // y is always 0, so the offset stays on the horizontal plane.
        return new Vector3(UnityEngine.Random.Range(_min, _max) * _scale.x, 0f, UnityEngine.Random.Range(_min, _max) * _scale.z);
    }

    public static string Localize(this string _key)
    {
        return Language.Get(_key);
    }
}

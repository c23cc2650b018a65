using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using UnityEngine;

/// <summary>
/// The map camera's rig: its position is the pivot, the map point at the centre of the screen that
/// the camera looks at. It can follow a transform or glide to a map object.
/// </summary>
public class GameCamera : MonoBehaviour
{
    public static GameCamera instance { get; private set; }

    public static Transform Transform => instance.camera.transform;

    public Camera camera;

    /// <summary> 0 is the closest view, 1 the farthest </summary>
    [Range(0f, 1f)]
    public float zoom;

    private Transform followed;
    private Coroutine moving;

    private void Awake()
    {
        instance = this;
        if (camera == null)
            camera = GetComponentInChildren<Camera>() ?? gameObject.AddComponent<Camera>();
    }

    public Vector3 GetPivot()
    {
        return transform.position;
    }

    /// <summary> The map point under the centre of the screen </summary>
    public Vector3 ScreenPointToNavCoord()
    {
        return GetPivot();
    }

    /// <summary> Keeps the pivot on the target until another move </summary>
    public void Follow(Transform _target)
    {
        StopMoving();
        followed = _target;
    }

    /// <summary> Glides the pivot to the map object in _time seconds (at once for 0), then calls _onShown </summary>
    public void Show(MapObject _target, Action _onShown, float _time)
    {
        StopMoving();
        followed = null;
        moving = StartCoroutine(MoveTo(_target.transform.position, _onShown, _time));
    }

    private void StopMoving()
    {
        if (moving != null)
            StopCoroutine(moving);
        moving = null;
    }

    private IEnumerator MoveTo(Vector3 _position, Action _onDone, float _time)
    {
        Vector3 start = transform.position;
        for (float passed = 0f; passed < _time; passed += Time.deltaTime)
        {
            transform.position = Vector3.Lerp(start, _position, passed / _time);
            yield return null;
        }
        transform.position = _position;
        moving = null;
        _onDone.Execute();
    }

    private void LateUpdate()
    {
        if (followed != null)
            transform.position = followed.position;
    }

    /// <summary> Orders the entities from the nearest to the position to the farthest </summary>
    public void SortByDistance<T>(List<T> _entities, Vector3 _position) where T : EntityBase
    {
        _entities.Sort((_a, _b) => (_a.ViewObjectPosition - _position).sqrMagnitude.CompareTo((_b.ViewObjectPosition - _position).sqrMagnitude));
    }

    /// <summary> The entity nearest to the pivot among those that meet the condition, or null </summary>
    public T FindNearest<T>(IEnumerable<T> _entities, Func<T, bool> _condition) where T : EntityBase
    {
        T nearest = null;
        float best = float.MaxValue;
        Vector3 pivot = GetPivot();
        foreach (T entity in _entities)
        {
            if (!_condition(entity))
                continue;
            float distance = (entity.ViewObjectPosition - pivot).sqrMagnitude;
            if (distance < best)
            {
                best = distance;
                nearest = entity;
            }
        }
        return nearest;
    }
}

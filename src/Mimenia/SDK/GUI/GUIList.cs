using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A list of UI items under one parent, made from a prefab and reused: Clear hides them all, and
/// GetItem shows the next one.
/// </summary>
public class GUIList : MonoBehaviour
{
    [SerializeField]
    private GameObject Prefab;

    private readonly List<GameObject> items = new List<GameObject>();
    private int used;

    /// <summary> Hides every item; _reserve items are made ready for the next fill </summary>
    public void Clear(int _reserve = 0)
    {
        foreach (var item in items)
        {
            if (item != null)
                item.SetActive(false);
        }
        items.RemoveAll(_item => _item == null);
        used = 0;
        while (items.Count < _reserve)
            items.Add(Create(null, typeof(Transform)));
    }

    /// <summary> The next item, made from _prefab (the list's own when null); _asLast moves it to the end </summary>
    public T GetItem<T>(GameObject _prefab = null, bool _asLast = false) where T : Component
    {
        GameObject item;
        if (used < items.Count && _prefab == null)
            item = items[used];
        else
        {
            item = Create(_prefab, typeof(T));
            items.Insert(used, item);
        }
        used++;
        item.SetActive(true);
        if (_asLast)
            item.transform.SetAsLastSibling();
        return item.GetComponent<T>() ?? item.AddComponent<T>();
    }

    /// <summary> The item at the index; the list grows to reach it </summary>
    public T GetItem<T>(int _index) where T : Component
    {
        while (used <= _index)
            GetItem<T>();
        return items[_index].GetComponent<T>() ?? items[_index].AddComponent<T>();
    }

    private GameObject Create(GameObject _prefab, Type _type)
    {
        GameObject prefab = _prefab != null ? _prefab : Prefab;
        GameObject item = prefab != null ? UnityEngine.Object.Instantiate(prefab) : new GameObject(_type.Name);
        item.transform.SetParent(transform, false);
        item.SetActive(false);
        return item;
    }
}

/*
 * Puts an item on the map as a sprite with a box collider so taps can reach it. Create builds the
 * whole object, and OnTap hands the item to the current player's storage.
 */
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;

/// <summary> An item lying on the map; a tap puts it into the storage </summary>
public class ItemObject : MonoBehaviour, IClickable
{
    public ItemLight Item;

    public static ItemObject Create(ItemLight _item, Vector3 _position)
    {
        var go = new GameObject(_item.Data != null ? _item.Data.name : "item");
        go.transform.position = _position;
        go.AddComponent<BoxCollider>();
        go.AddComponent<SpriteRenderer>().sprite = _item.Data != null ? _item.Data.icon : null;
        var itemObject = go.AddComponent<ItemObject>();
        itemObject.Item = _item;
        return itemObject;
    }

    public void OnTap()
    {
        // The object is removed only when AddItem reports success; otherwise it stays on the map
        // for another tap.
        if (Player.Current.Items.AddItem(Item, gameObject, StatisticTag.DESTROY))
            Destroy(gameObject);
    }
}

/*
 * An item entry whose count is an Expression evaluated with caller-supplied arguments, defaulting
 * to "1". AsItems turns a list into an array of Items in the same order, one per entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK.Items;

[Serializable]
public class ItemDynamic
{
	public int id;
	public Expression Count;

	private Item asItem;

	public ItemDynamic()
	{
		Count = new Expression("1");
	}

	public Item AsItem(params Expression.Arg[] _arguments)
	{
		return new Item(id, Count.EvaluateToInt(_arguments));
	}

	public ItemData Data
	{
		get
		{
			return ItemDatabase.instance[id];
		}
	}

	public static Item[] AsItems(IList<ItemDynamic> _items, params Expression.Arg[] _arguments)
	{
		Item[] items = new Item[_items.Count];
		for (int i = _items.Count - 1; i >= 0; i--)
		{
			items[i] = _items[i].AsItem(_arguments);
		}
		return items;
	}
}

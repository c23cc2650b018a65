using System;
using Mimenia.SDK.Tools;
using UnityEngine;

/// <summary>
/// Shows and hides the bubbles over map objects: bubble groups under the object's bubble node, one
/// for each name, made with one icon bubble the first time and shown again later.
/// </summary>
public static class Bubbles
{
    /// <summary> Seconds a bubble takes to go when it is not hidden at once </summary>
    public const float HideTime = 0.25f;

    /// <summary>
    /// Shows the node's bubble group of the name, set up by _setup (as made by BDrop). Before the
    /// object is on the map it has no node: nothing shows, its view shows the bubble when it comes.
    /// </summary>
    public static BubbleGroup ShowCustom(Transform _node, string _name, Action<BubbleGroup> _setup)
    {
        if (_node == null)
            return null;
        Transform found = _node.Find(_name);
        BubbleGroup group = found != null ? found.GetComponent<BubbleGroup>() : Create(_node, _name);
        group.gameObject.SetActive(true);
        _setup.Execute(group);
        return group;
    }

    private static BubbleGroup Create(Transform _node, string _name)
    {
        var groupObject = new GameObject(_name);
        groupObject.transform.SetParent(_node, false);
        var group = groupObject.AddComponent<BubbleGroup>();
        var bubbleObject = new GameObject(_name + "_bubble");
        bubbleObject.transform.SetParent(groupObject.transform, false);
        var bubble = bubbleObject.AddComponent<IconBubble>();
        bubble.Owner = group;
        group.bubbles = new Bubble[] { bubble };
        return group;
    }

    /// <summary> The setup of a drop bubble: its icon bubbles show the sprite, and a tap on them goes to the map object </summary>
    public static Action<BubbleGroup> BDrop(Sprite _icon)
    {
        return _group =>
        {
            foreach (IconBubble bubble in _group.GetBubbles<IconBubble>())
                bubble.Set(_icon, null);
        };
    }

    /// <summary> Hides the group after _time seconds (at once for 0) </summary>
    public static void Hide(BubbleGroup _group, float _time = 0)
    {
        if (_time <= 0f)
        {
            _group.gameObject.SetActive(false);
            return;
        }
        Clocks.CallIn(() =>
        {
            if (_group != null)
                _group.gameObject.SetActive(false);
        }, _time);
    }

    /// <summary> Hides every bubble group of the node, at once or after HideTime </summary>
    public static void HideAll(Transform _node, bool _immediate)
    {
        foreach (BubbleGroup group in _node.GetComponentsInChildren<BubbleGroup>(true))
            Hide(group, _immediate ? 0f : HideTime);
    }
}

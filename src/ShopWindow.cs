using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The shop page of one kind of entity: its price at the player's level and a buy button that places one on the map.
/// A road piece has no button: it is dragged from the page onto the map.
/// </summary>
public class ShopWindow : WindowBase, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [SerializeField] private Text offer;
    [SerializeField] private Button buyButton;

    private EntityData entity;
    private MapObject dragged;

    protected override void Awake()
    {
        base.Awake();
        buyButton.onClick.AddListener(Buy);
    }

    public static void Show(EntityData _entity)
    {
        var window = GUIManager.Instance.GetWindow<ShopWindow>();
        window.entity = _entity;
        var pack = _entity.GetPack(Player.Current);
        window.buyButton.gameObject.SetActive(!typeof(EntityRoadBuilder).IsAssignableFrom(_entity.Behaviour));
        window.offer.text = pack != null ? _entity.name + ": " + pack.price + " " + pack.itemType.name : _entity.name + ": " + Language.Get("level_num", _entity.Level.ToString());
        window.Open();
    }

    private void Buy()
    {
        var pack = entity.GetPack(Player.Current);
        if (pack == null)
            return;
        var data = entity;
        Payment.Pay(new Item(pack.itemType, pack.price), StatisticTag.BUILD, () =>
        {
            EntityBase.Create(data, PlaceFor(data)).OnBuilt();
            Close();
        }, null, null);
    }

    public void OnBeginDrag(PointerEventData _eventData)
    {
        if (typeof(EntityRoadBuilder).IsAssignableFrom(entity.Behaviour))
            dragged = EntityRoadBuilder.CreateDraggable(entity)?.ViewGameObject.GetComponent<MapObject>();
    }

    public void OnDrag(PointerEventData _eventData)
    {
        if (dragged != null)
            dragged.OnDrag(_eventData);
    }

    /// <summary> The drop ends the piece's drag on the map </summary>
    public void OnEndDrag(PointerEventData _eventData)
    {
        if (dragged != null)
            dragged.OnEndDrag(_eventData);
        dragged = null;
    }

    /// <summary> An animal goes into the yard that keeps its kind; anything else where the camera looks </summary>
    private static Vector3 PlaceFor(EntityData _data)
    {
        foreach (var yard in Player.Current.Entities.GetEntities<EntityYard>())
        {
            if (yard.UnitType == _data)
                return yard.ViewObjectPosition;
        }
        return GameCamera.instance.GetPivot();
    }
}

/*
 * Mine window that lists either the repair cost or the first production recipe, with the basic
 * currency in its own label. Show routes an entity here, and Init picks repair or recipe data and
 * opens the window. The OK button repairs the mine or starts that recipe, then closes.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.UI;
using Tools = Mimenia.SDK.Tools;

public class UIMine : UINeedItem
{
    [SerializeField] private GUIList Items;
    [SerializeField] private Text coinLabel;
    [SerializeField] private Text timeLabel;
    private EntityMine myEntity;

    private void Init(EntityMine pEntity)
    {
        myEntity = pEntity;
        if (!myEntity.IsRepaired)
        {
            timeLabel.text = Tools.Clocks.SecToTime(myEntity.RepairInfo.Time);
            SetItems(myEntity.RepairInfo.Components, StatisticTag.BUILD, myEntity.ViewGameObject);
        }
        else
        {
            var recipe = myEntity.GetSettings<ComponentJobQueueSettings>().RecipeList[0];
            timeLabel.text = Tools.Clocks.SecToTime(recipe.Time);
            SetItems(recipe.Components, StatisticTag.RECIPE, myEntity.ViewGameObject);
        }

        if (!IsOpened)
            Open();
    }

    public override void SetItems(System.Collections.Generic.IList<Mimenia.SDK.Items.Item> items, StatisticTag pTag, GameObject pObj)
    {
        // The list is copied so that removing the coin entry leaves the caller's list intact.
        var list = new System.Collections.Generic.List<Mimenia.SDK.Items.Item>(items);
        // Only the first basic-currency entry is pulled out; it is shown in coinLabel and removed
        // from the listed items.
        var coins = list.Find(it => it.Data.id == ItemDatabase.instance.basicCurrencyId);

        if (coins != null)
        {
            coinLabel.text = coins.Count.ToString();
            list.Remove(coins);
        }
        else
            coinLabel.text = string.Empty;

        base.SetItems(list, pTag, pObj);
    }

    public static void Show(EntityBase pEntity)
    {
        var entityMine = pEntity as EntityMine;

        // Entities that are not mines are ignored, and no window opens.
        if (entityMine == null)
            return;

        GUIManager.Instance.GetWindow<UIMine>().Init(entityMine);
    }

    public override void OkButtonClick()
    {
        if (!myEntity.IsRepaired)
        {
            myEntity.TryRepair();
        }
        else
        {
            var recipe = myEntity.GetSettings<ComponentJobQueueSettings>().RecipeList[0];
            myEntity.StartJob(recipe);
        }

        Close();
    }
}

using System.Collections.Generic;
using Mimenia.SDK.IAP;

namespace Mimenia.SDK.Items.Store
{
    /// <summary> A page of the bank: the bank bundles that sell one currency </summary>
    public class BankPage
    {
        public readonly int ItemId;
        public readonly List<VirtualGood> Bundles;

        public BankPage(int _itemId)
        {
            ItemId = _itemId;
            // The bundles of the page that the currency names; offers and the subscription have pages of their own
            Bundles = BankBundles.list != null ? BankBundles.list.FindAll(good => good.id == _itemId && good.page == ItemDatabase.instance[_itemId].name) : new List<VirtualGood>();
        }

        public string Title
        {
            get
            {
                var data = ItemDatabase.instance[ItemId];
                return data != null ? data.name.Localize() : string.Empty;
            }
        }
    }
}

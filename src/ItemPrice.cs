/// <summary> An item named in a table cell, with its amount, such as "wood:3" </summary>
public class ItemPrice
{
    public ItemPrice(string _name, int _count)
    {
    }
}

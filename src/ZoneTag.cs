using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The tag over a zone: it shows the zone's state (the level it needs, its price, the time left)
/// and takes the taps on the zone. A tap on a locked zone next to an unlocked one buys it, a tap
/// on a running timer speeds it up for gems.
/// </summary>
public class ZoneTag : MonoBehaviour, IClickable
{
    [SerializeField] private Text text;

    public Area Area { get; private set; }

    public void Init(Area _area)
    {
        Area = _area;
        Refresh();
    }

    /// <summary> What the tag shows: nothing once unlocked </summary>
    public string Label
    {
        get
        {
            if (Area.Unlocked)
                return string.Empty;
            if (Area.UnlockFinishTime > 0)
                return Clocks.SecToTime(Mathf.Max(Area.UnlockFinishTime - Clocks.time, 0));
            if (!Area.IsClickable)
                return Language.Get("soaring_level", Area.Level.ToString());
            var price = new System.Text.StringBuilder();
            foreach (var item in Area.Price)
                price.Append(price.Length > 0 ? ", " : string.Empty).Append(item);
            return price.ToString();
        }
    }

    private void Update()
    {
        if (Area != null)
            Refresh();
    }

    private void Refresh()
    {
        if (text != null)
            text.text = Label;
    }

    public void OnTap()
    {
        if (Area.Unlocked)
            return;
        if (Area.UnlockFinishTime > 0)
        {
            if (Clocks.time < Area.UnlockFinishTime)
                Area.SpeedUp();
            else
                Area.DoUnlock();
            return;
        }

        var error = AreaManager.Controller.GetAreaUnlockable(Area) as string;
        if (error != null)
        {
            Debug.Log(Area.name + ": " + error);
            if (SoaringText.instance != null)
            {
                if (error == AreaController.ErrorLevel)
                    SoaringText.instance.Init(Area.Level);
                else
                    SoaringText.instance.Init(error.Localize());
            }
            return;
        }

        Area.ToggleHighlight(true);
        Area.DoUnlock();
    }
}

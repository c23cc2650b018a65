/*
 * Daily bonus window for an EntityDaily. Open checks the level and quest requirements before
 * showing. OnOpen wires the buttons and starts a coroutine that reveals each day's reward one
 * after another. Closing the window collects the reward through the entity.
 */
using System.Collections;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

public class UIDailyBonus : WindowBase
{
    [SerializeField]
    private GUIList daysList;
    [SerializeField]
    private Button takeButton;
    [SerializeField]
    private Button closeButton;

    private DayItemPrefab[] allDays = new DayItemPrefab[0];

    EntityDaily entityDaily;
    public static UIDailyBonus Instance;

    public override bool Open(Mimenia.SDK.Entities.EntityBase _entity)
    {
        var entity = _entity as EntityDaily;

        if (entity == null)
            return false;

        // Below the required level, the window stays shut and the required level is shown as
        // floating text.
        if (_entity.Player.level < entity.LevelRequired)
        {
            SoaringText.instance.Init(entity.LevelRequired);
            return false;
        }

        // A negative QuestRequired means there is no quest gate.
        if (entity.QuestRequired >= 0 && !_entity.Player.Quests.IsPlayingOrComplete(QuestDatabase.Instance[entity.QuestRequired]))
            return false;

        // Stored before Open so that OnOpen finds it, and cleared again if opening fails.
        entityDaily = entity;

        if (!Open())
        {
            entityDaily = null;
            return false;
        }
        return true;
    }

    protected override void Awake()
    {
        Instance = this;
        base.Awake();
    }

    public override void OnOpen()
    {
        if (entityDaily == null)
            entityDaily = Player.Current.Entities.GetEntity<EntityDaily>();

        if (entityDaily == null)
        {
            Close();
            return;
        }

        takeButton.gameObject.SetActive(!entityDaily.IsCollected);
        // Listeners are added on every open and removed in OnClose, so they do not pile up. Both
        // buttons just close; the collect itself happens in OnClose.
        takeButton.onClick.AddListener(Close);
        closeButton.onClick.AddListener(Close);
        LoadData();
    }

    public override void OnClose()
    {
        takeButton.onClick.RemoveAllListeners();
        closeButton.onClick.RemoveAllListeners();
        CollectAll();
        entityDaily = null;
        GUIElement<WindowBase>.GetElement<UIVoteInterface>().ShowVoteInterface();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        daysList.Clear();
    }

    private void LoadData()
    {
        var rewards = entityDaily.BonusList;
        allDays = new DayItemPrefab[rewards.Length];
        // Stopping earlier coroutines keeps a reopen from running two reveal loops into the same
        // list.
        StopAllCoroutines();
        StartCoroutine(LoadDays(rewards));
    }

    private IEnumerator LoadDays(Mimenia.SDK.Items.Item[] _rewards)
    {
        if (entityDaily == null)
        {
            Debug.LogError("EntityDaily is null");
            Close();
            yield break;
        }
        var bonusPosition = entityDaily.BonusPosition;
        // Each day appears AnimationTime after the previous one: with 7 rewards and 0.2 s, the
        // first day shows at 0.2 s and the last at 1.4 s.
        yield return new WaitForSeconds(AnimationTime);

        for (var i = 0; i < _rewards.Length; i++)
        {
            var day = daysList.GetItem<DayItemPrefab>(i);
            allDays[i] = day;
            day.Show(i, bonusPosition, _rewards[i]);
            yield return new WaitForSeconds(AnimationTime);
        }

        yield return null;
    }

    private void CollectAll()
    {
        if (entityDaily != null)
            entityDaily.DoCollect();
    }
}

using System;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
    /// <summary> An entity that makes items by its recipes through its job queue </summary>
    [RequireComponent(typeof(ComponentJobQueue))]
    public class EntityProducer : EntityBase
    {
        public ComponentJobQueueData jobs;
        protected ComponentMapObjectData map;
        protected ComponentAnimatorData anim;
        /// <summary> The base shows IsWorking and IsReady on the animator </summary>
        public bool UseAnimator = true;

        /// <summary> A job finished and its drop waits </summary>
        public event Action<EntityProducer> OnReady;
        /// <summary> The drop was claimed </summary>
        public event Action<EntityProducer> OnCollect;

        protected override void Init()
        {
            base.Init();
            jobs = GetData<ComponentJobQueueData>();
            map = GetData<ComponentMapObjectData>();
            anim = GetData<ComponentAnimatorData>();

            jobs.OnProduceBegin += (_data, _job) => RefreshAnimator();
            jobs.OnProduceFinish += (_data, _job) =>
            {
                RefreshAnimator();
                if (IsReady())
                    OnReady.Execute(this);
            };
            jobs.OnDropsClaimed += _data =>
            {
                RefreshAnimator();
                OnCollect.Execute(this);
            };
        }

        public override void Start()
        {
            base.Start();
            RefreshAnimator();
        }

        private void RefreshAnimator()
        {
            if (!UseAnimator || anim == null)
                return;
            anim.SetBool("IsWorking", IsWorking());
            anim.SetBool("IsReady", IsReady());
        }

        /// <summary> A job runs </summary>
        public bool IsWorking() => jobs.GotJob();
        /// <summary> A drop waits to be claimed </summary>
        public bool IsReady() => jobs.GotDrop();
        /// <summary> The queue has room for another job </summary>
        public bool IsIdle() => jobs.GetJobs().Count < jobs.GetQueueSlots() + 1;
        public bool DropIsFull() => jobs.DropIsFull();

        /// <summary> The level, the queue and the drop allow the recipe, and the player holds its components </summary>
        public virtual bool CanStart(ItemCraftData _recipe)
        {
            return _recipe != null && Player.level >= _recipe.Level && IsIdle() && !DropIsFull()
                   && Player.Items.CanRemoveItems(_recipe.Components);
        }

        /// <summary> Starts the first recipe </summary>
        public bool StartJob()
        {
            return StartJob(jobs.Settings.RecipeList.First());
        }

        public virtual bool StartJob(ItemData _item)
        {
            return _item != null && StartJob(jobs.Settings.GetRecipe(_item.id));
        }

        /// <summary> Takes the recipe's components and queues its job; when only components are short, the payment dialog offers them </summary>
        public virtual bool StartJob(ItemCraftData _recipe)
        {
            if (!CanStart(_recipe))
            {
                if (_recipe != null && Player.level >= _recipe.Level && IsIdle() && !DropIsFull())
                    Payment.Pay(_recipe.Components, StatisticTag.START_PRODUCE, () => jobs.AddJob(_recipe), null, ViewGameObject);
                return false;
            }
            if (!RemoveComponents(_recipe))
                return false;
            jobs.AddJob(_recipe);
            return true;
        }

        protected virtual bool RemoveComponents(ItemCraftData _recipe)
        {
            return _recipe.Components.Count == 0 || Player.Items.RemoveItems(_recipe.Components, ViewGameObject, StatisticTag.START_PRODUCE);
        }

        /// <summary> Claims the drop into the storage; the effect starts at _effectTarget or the view </summary>
        public bool TryCollect(GameObject _effectTarget = null)
        {
            return jobs.GotDrop() && jobs.ClaimDropAll(_effectTarget);
        }
    }

    /// <summary> An entity that can be collected (removed), with a tool when it requires one </summary>
    public class EntityCollectable : EntityBase
    {
        protected ComponentAnimatorData anims;
        public byte Lives;
        [Id(typeof(ItemDatabase))] public int ToolRequired = -1;

        public ItemData ItemRequired => ToolRequired >= 0 ? ItemDatabase.instance[ToolRequired] : null;

        protected override void Init()
        {
            base.Init();
            anims = GetData<ComponentAnimatorData>();
        }

        public virtual void SetLives(byte _liveCount)
        {
            Lives = _liveCount;
        }

        public virtual bool IsCollectable => true;

        /// <summary> Collectable, and the player holds the tool it requires </summary>
        public virtual bool CanCollect()
        {
            return IsCollectable && (ItemRequired == null || Player.Items.ItemCount(ItemRequired.id) > 0);
        }

        /// <summary> Spends the tool and removes the entity; _forced skips the checks and the tool </summary>
        public virtual bool Collect(bool _forced = false, ItemData _tool = null)
        {
            if (!_forced)
            {
                if (!CanCollect())
                    return false;
                var tool = _tool ?? ItemRequired;
                if (tool != null && !Player.Items.RemoveItem(tool.id, 1, ViewGameObject, StatisticTag.DESTROY))
                    return false;
            }
            Destroy();
            return true;
        }

        public override JsonObject Serialize()
        {
            var json = base.Serialize();
            json["l"] = (int) Lives;
            return json;
        }

        public override void Deserialize(JsonObject _data)
        {
            base.Deserialize(_data);
            if (_data != null)
                Lives = (byte) _data.Get("l", (int) Lives);
        }
    }

    /// <summary> An entity that only stands on the map and can be tapped </summary>
    public class EntityStatic : EntityBase
    {
        protected ComponentMapObjectData Map;

        protected override void Init()
        {
            base.Init();
            Map = GetData<ComponentMapObjectData>();
        }
    }

    /// <summary> On a view object: the entity it shows </summary>
    public class EntityView : MonoBehaviour
    {
        public EntityBase Entity;
    }
}

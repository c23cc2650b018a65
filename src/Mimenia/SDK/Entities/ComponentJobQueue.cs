/*
 * Keeps an entity's production queue and the items it produces. ComponentJobQueue is the
 * EntityComponent that creates the data in Setup and removes its Update from Clocks.OnTick when
 * destroyed. ComponentJobQueueSettings reads the recipes, queue slots and drop limit from JSON.
 * ComponentJobQueueData holds a jobs list, where the first entry is the running job, and a drops
 * list of finished output. A job added to an empty list begins at once; on each clock tick Update
 * removes the jobs whose ending time has passed, merges their output into drops by ID, and starts
 * the next job. Serialize and Deserialize store both lists under "j" and "d".
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
    public class ComponentJobQueue : EntityComponent
    {
        public ComponentJobQueueData Data { get; private set; }
        public override object GetData() => Data;
        /// <summary>
        /// The data's constructor subscribes its Update to Clocks.OnTick, and OnDestroy undoes this
        /// for whatever Data is held at that time.
        /// </summary>
        public override void Setup(EntityBase _entity) => Data = new ComponentJobQueueData(_entity);

        private void OnDestroy()
        {
            // Data stays null if Setup never ran, so there is nothing to unsubscribe.
            if (Data != null)
                Clocks.OnTick -= Data.Update;
        }
    }

    public class ComponentJobQueueSettings
    {
        public readonly List<ItemCraftData> RecipeList = new List<ItemCraftData>();
        /// <summary> The basket that is dragged to collect the drop </summary>
        public Sprite CollectorImage;
        /// <summary> Jobs that may wait behind the running one </summary>
        public int QueueSlots;
        /// <summary> Drops that may wait before the work stops </summary>
        public int DropMax = 1;

        public ComponentJobQueueSettings(JsonObject _data)
        {
            foreach (JsonObject recipe in _data.Get("recipes", new JsonArray()))
                RecipeList.Add(new ItemCraftData(recipe));
            // A new Sprite holds just the name read from "collector", which defaults to "basket".
            CollectorImage = new Sprite {name = _data.Get("collector", "basket")};
            QueueSlots = _data.Get("slots", 0);
            DropMax = _data.Get("drop", 1);
        }

        /// <summary> The recipe that makes the item </summary>
        public ItemCraftData GetRecipe(int _itemId)
        {
            // Returns the first recipe whose item id matches, or null; AddJob(ItemData) then
            // builds a recipe from the item itself.
            return RecipeList.Find(_r => _r.Item.id == _itemId);
        }
    }

    /// <summary> The jobs of an entity: one runs, the others wait; a finished job leaves a drop to claim </summary>
    public class ComponentJobQueueData : ISerializable<JsonObject>
    {
        public readonly EntityBase Entity;
        public readonly ComponentJobQueueSettings Settings;

        private readonly List<EntityJob> jobs = new List<EntityJob>();
        private readonly List<EntityDrop> drops = new List<EntityDrop>();

        public event Action<ComponentJobQueueData, EntityJob> OnProduceEnqueue;
        public event Action<ComponentJobQueueData, EntityJob> OnProduceBegin;
        public event Action<ComponentJobQueueData, EntityJob> OnProduceUpdate;
        public event Action<ComponentJobQueueData, EntityJob> OnProduceFinish;
        public event Action<ComponentJobQueueData, EntityDrop> OnDropClaimed;
        public event Action<ComponentJobQueueData> OnDropsClaimed;

        public ComponentJobQueueData(EntityBase _entity)
        {
            Entity = _entity;
            Settings = _entity.GetSettings<ComponentJobQueueSettings>();
            Clocks.OnTick += Update;
        }

        public EntityJob GetCurrentJob() => jobs.Count > 0 ? jobs[0] : null;
        public List<EntityJob> GetJobs() => jobs;
        public int GetQueueSlots() => Settings.QueueSlots;
        public bool GotJob() => jobs.Count > 0;
        public bool GotDrop() => drops.Count > 0;
        public EntityDrop[] GetDrop() => drops.ToArray();
        /// <summary>
        /// Drops of the same ID are merged in Update, so this counts distinct drop entries, not
        /// item amounts; with DropMax 1, one entry is enough to make it full.
        /// </summary>
        public bool DropIsFull() => drops.Count >= Settings.DropMax;

        public EntityJob AddJob(ItemCraftData _recipe)
        {
            return Enqueue(new EntityJob(_recipe));
        }

        /// <summary> A job of the item's recipe </summary>
        public EntityJob AddJob(ItemData _item)
        {
            var recipe = Settings.GetRecipe(_item.id) ?? new ItemCraftData(_item);
            return AddJob(recipe);
        }

        /// <summary> A wait of _seconds that makes nothing </summary>
        public EntityJob AddJob(int _seconds)
        {
            // Count 0 means Update removes the job without leaving a drop, so it only delays the
            // jobs behind it.
            return Enqueue(new EntityJob {Length = _seconds, Count = 0});
        }

        private EntityJob Enqueue(EntityJob _job)
        {
            jobs.Add(_job);
            OnProduceEnqueue.Execute(this, _job);
            // Only a job added to an empty queue begins here; later jobs begin from Update when
            // they reach the front.
            if (jobs.Count == 1)
                BeginCurrent();
            return _job;
        }

        private void BeginCurrent()
        {
            var job = GetCurrentJob();
            if (job == null)
                return;
            // Begin is skipped for a job that is already started, but OnProduceBegin fires either
            // way.
            if (!job.IsStarted)
                job.Begin();
            OnProduceBegin.Execute(this, job);
        }

        /// <summary> Each second: finishes the jobs whose time is up, or tells the running one's progress </summary>
        public void Update()
        {
            var job = GetCurrentJob();
            // Several jobs can finish in one tick. For example, with jobs of 10 and 20 seconds,
            // the first ending at 100 and the clock at 125, the first finishes, the second gets
            // 100 + 20 = 120 and also finishes in this same loop.
            while (job != null && job.endingTime <= Clocks.time)
            {
                jobs.RemoveAt(0);
                if (job.AsItem != null && job.Count > 0)
                {
                    // Two finished jobs of the same item leave a single drop whose Count is their
                    // sum.
                    var same = drops.Find(_d => _d.ID == job.ID);
                    if (same != null)
                        same.Count += job.Count;
                    else
                        drops.Add(new EntityDrop(job));
                }
                OnProduceFinish.Execute(this, job);
                var next = GetCurrentJob();
                // A queued job starts where the finished one ended, so a long absence catches up.
                if (next != null && !next.IsStarted)
                    next.endingTime = job.endingTime + next.Length;
                BeginCurrent();
                job = next;
            }
            // Only the job still running after the loop gets a progress event.
            if (job != null)
                OnProduceUpdate.Execute(this, job);
        }

        public void ClearJobs()
        {
            jobs.Clear();
        }

        public void ClearDrop()
        {
            drops.Clear();
        }

        /// <summary> Puts every drop into the storage; false when it has no room for them </summary>
        public bool ClaimDropAll(GameObject _effectTarget = null)
        {
            // With nothing to claim this returns false, so ClaimOnTap reports no claim.
            if (drops.Count == 0)
                return false;
            var items = new List<Item>();
            foreach (var drop in drops)
                items.Add(drop);
            var player = Entity.Player;
            // The whole list is checked first; if it is rejected, the drops stay where they are
            // and false is returned.
            if (!player.Items.CanAddItems(items, ProcessMethod.Reject))
                return false;
            player.Items.AddItems(items, _effectTarget != null ? _effectTarget : Entity.ViewGameObject, StatisticTag.OutJob, ProcessMethod.NoCheck, DisplayType.Drop);
            // Copied before clearing, so OnDropClaimed handlers already see an empty drops list.
            var claimed = drops.ToArray();
            drops.Clear();
            foreach (var drop in claimed)
                OnDropClaimed.Execute(this, drop);
            OnDropsClaimed.Execute(this);
            return true;
        }

        /// <summary> A tap on the entity claims its drop </summary>
        public bool ClaimOnTap(bool _isClickable)
        {
            // Short-circuits: a non-clickable tap or an empty drop list returns false without
            // touching the storage.
            return _isClickable && GotDrop() && ClaimDropAll();
        }

        public JsonObject Serialize()
        {
            var json = new JsonObject();
            var jobList = new JsonArray();
            foreach (var job in jobs)
                jobList.Add(job.Serialize());
            var dropList = new JsonArray();
            foreach (var drop in drops)
                dropList.Add(drop.Serialize());
            json["j"] = jobList;
            json["d"] = dropList;
            return json;
        }

        public void Deserialize(JsonObject _data)
        {
            // Clearing first makes loading replace the current state, and a missing key gives an
            // empty list. Loaded jobs are not begun and raise no OnProduceEnqueue.
            jobs.Clear();
            drops.Clear();
            foreach (JsonObject job in _data.Get("j", new JsonArray()))
            {
                var loaded = new EntityJob();
                loaded.Deserialize(job);
                jobs.Add(loaded);
            }
            foreach (JsonObject drop in _data.Get("d", new JsonArray()))
                drops.Add(new EntityDrop(drop));
        }
    }
}

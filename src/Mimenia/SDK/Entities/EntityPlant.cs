/*
 * Plant that grows one fruit per life. Each growth cycle spends a life and queues the fruit
 * recipe, and harvesting the drop starts the next cycle. With no lives, job or drop left, the
 * plant counts as dead, and only a dead plant can be collected. Animator flags follow the ready
 * and dead states.
 */
using Mimenia.SDK.Plugins;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
    [RequireComponent(typeof(ComponentJobQueue))]
    public class EntityPlant : EntityCollectable
    {
        protected ComponentJobQueueData jobs;

        /// <summary>
        /// Проверяет, заcохло ли растение.
        /// </summary>
        public bool IsDead
        {
            get { return Lives == 0 && jobs.GetCurrentJob() == null && !jobs.GotDrop(); }
        }

        public ItemData Fruit { get; private set; }

        protected override void Init()
        {
            base.Init();

            jobs = GetData<ComponentJobQueueData>();
            // A finished job is handled as a return to IDLE, which sets the ready flag for the new
            // drop.
            jobs.OnProduceFinish += (_data, _job) => { OnStateChanged(EntityState.IDLE); };
            jobs.OnDropClaimed += OnHarvest;

            if (jobs.Settings.RecipeList.Count == 0)
            {
                Debug.LogError("Fruit for " + EntityData.name + " is not specified!");
                return;
            }

            // The fruit is the output of the first recipe; without recipes, Fruit stays null and
            // an error is logged.
            Fruit = jobs.Settings.RecipeList[0].Item.Data;
        }

        public override void Start()
        {
            base.Start();
            StartGrow();
        }

        #region Growing
        private void StartGrow()
        {
            // The animator runs only while there is something to show: a ripe drop or a dead
            // plant.
            anims.SetEnable(jobs.GotDrop() || IsDead);

            // A cycle starts only when nothing is growing or waiting. With Lives 3, the plant
            // yields three fruits and is then dead.
            if (!jobs.GotDrop() & !jobs.GotJob() && Lives > 0)
            {
                Lives--;
                jobs.AddJob(Fruit);
            }
        }

        protected void OnHarvest(ComponentJobQueueData _componentJobQueueData, EntityDrop _drop)
        {
            CurrentEntityState = EntityState.NONE;

            StartGrow();
            anims.SetEnable(true);

            anims.SwitchToState("harvest");
        }

        protected override EntityState OnStateChanged(EntityState _newState)
        {
            // Without a view there is no animator to update, so the state passes through
            // unchanged.
            if (ViewObject == null)
                return _newState;

            switch (_newState)
            {
                case EntityState.NONE:
                case EntityState.IDLE:
                    anims.SetEnable(true);

                    if (IsDead)
                    {
                        anims.SetBool("IsDead", true);
                    }
                    else
                    {
                        anims.SetBool("IsReady", jobs.GotDrop());
                    }
                    break;
            }

            return _newState;
        }

        public override void SetLives(byte _liveCount)
        {
            base.SetLives(_liveCount);

            // Setting zero lives empties the queue and the drops, so IsDead becomes true and the
            // IDLE state shows it.
            if (_liveCount == 0)
            {
                jobs.ClearJobs();
                jobs.ClearDrop();
                CurrentEntityState = EntityState.IDLE;
            }
            else
            {
                StartGrow();

                if (ViewObject != null)
                {
                    // An existing view is rebuilt, but no view is created if there was none.
                    ViewObjectDestroy();
                    ViewObjectCreate();
                }
            }
        }
        #endregion Growing
        #region Collect
        public override bool IsCollectable
        {
            get { return IsDead; }
        }

        public override bool CanCollect()
        {
            return IsDead && base.CanCollect();
        }

        public override bool Collect(bool _forced = false, ItemData _tool = null)
        {
            if (!IsDead) return false;
            return base.Collect(_forced, _tool);
        }
        #endregion Collect

        public bool GotDrop()
        {
            return jobs.GotDrop();
        }
    }
}

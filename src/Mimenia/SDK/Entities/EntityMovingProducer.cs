/*
 * Producer that wanders its area and runs on charges: each job costs one charge, and when none
 * remain the recipe ingredients must be paid to refill to ChargesMax. Init wires the tap, drop,
 * ready and collect events. OnViewEnable finds the Unit and starts movement once the player is
 * loaded. StartMove then walks the unit around or halts it, depending on IsHungry. Because setting
 * Charges refreshes tap focus and animation, loads and job starts update the view too. The charge
 * count is saved under the key c.
 */
using Mimenia.SDK.Plugins;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
    [RequireComponent(typeof(ComponentMapObject))]
    public class EntityMovingProducer : EntityProducer
    {
        protected Unit Unit;

        #region Producer properties
        private int charges;

        public int Charges
        {
            get { return charges; }
            set
            {
                charges = value;
                UpdateFocus();
            }
        }

        public int ChargesMax { get; protected set; }

        private bool IsHungry
        {
            // Hungry means no charges, no unclaimed drop and no running job, so the producer needs
            // feeding before it can work again.
            get { return Charges <= 0 && !jobs.GotDrop() && !jobs.GotJob(); }
        }

        private void UpdateFocus()
        {
            map.FocusOnTap = IsHungry;

            if (anim != null)
            {
                anim.SetBool("IsHungry", IsHungry);
                anim.SetTrigger("Idle");
                StartMove();
            }
        }
        #endregion Infobar

        #region Things to fix
        public Mimenia.SDK.Items.Item Request;
        #endregion Things to fix
        
        #region Mono/Entity
        protected override void Init()
        {
            UseAnimator = false;
            base.Init();

            // The && short-circuits, so TryCollect runs only when the incoming flag is true.
            map.OnSelectFirst += _b => _b && TryCollect();
            map.IsDynamic = true;
            map.FocusOnTap = false;
            map.IsDraggable = false;

            // While charges remain, claiming the drops starts the next job straight away, so
            // production chains without a tap.
            jobs.OnDropsClaimed += (_data) =>
            {
                if (Charges > 0)
                    StartJob();
            };

            OnReady += EntityProducer_OnReady;
            OnCollect += EntityMovingProducer_OnCollect;

            // Read from the entity's filter values under collect_count, with 20 when the value is
            // absent.
            ChargesMax = FilterValues.GetValue(EntityData, "collect_count", 20);
            var recipe = jobs.Settings.RecipeList.First();
            // Request is the first ingredient of the first recipe, or null when there is no
            // recipe.
            Request = recipe != null ? recipe.Components.First() : null;
        }

        public override void Start()
        {
            base.Start();

            if (Charges != 0)
                StartJob();
            map.FocusOnTap = IsHungry;
        }

        private void EntityMovingProducer_OnCollect(EntityProducer _producer)
        {
            if (Unit != null)
            {
                Unit.StopWalking();

                if (anim != null)
                {
                    anim.SetTrigger("Collect");
                    anim.SwitchToState("Collect");
                }
                
                UpdateFocus();
            }
            if (map != null && map.mapObject != null)
            {
                // The footprint shrinks to 1 after collection and grows to 2 on ready, so the tap
                // area is larger while a product waits. ResetCollider applies the new size.
                map.MapSize = new Vector3(1, 1, 1);
                map.mapObject.ResetCollider();
            }
        }
        
        private void EntityProducer_OnReady(EntityProducer _producer)
        {
            UpdateFocus();
            if (map != null && map.mapObject != null)
            {
                map.MapSize = new Vector3(2, 2, 2);
                map.mapObject.ResetCollider();
            }
        }

        public override void OnBuilt()
        {
            ViewObjectCreate();
            GameCamera.instance.Follow(ViewObjectTransform);
        }

        protected override void OnViewEnable()
        {
            Unit = map.mapObject.GetComponentInChildren<Unit>();
            Unit.appearance = Unit.appearanceNode.GetComponent<UnitAppearance>();

            if (anim != null)
            {
                anim.SetBool("IsHungry", IsHungry);
                anim.SetBool("IsReady", false);
                anim.SetTrigger("Idle");
            }

            // Before the player has loaded, movement is deferred to Player_OnAfterLoaded, which
            // unsubscribes after one run. OnViewDisable also removes the handler so a disabled
            // view is not moved.
            if (Player.Loaded)
                StartMove();
            else
                Player.OnAfterLoaded += Player_OnAfterLoaded;

            base.OnViewEnable();
        }

        protected override void OnViewDisable()
        {
            Player.OnAfterLoaded -= Player_OnAfterLoaded;
            base.OnViewDisable();
        }

        private void Player_OnAfterLoaded(Mimenia.SDK.Player _player, bool _firstLoad)
        {
            // Load events for other players are ignored, and the handler stays subscribed.
            if (_player != Player)
                return;

            StartMove();
            Player.OnAfterLoaded -= Player_OnAfterLoaded;
        }
        #endregion Mono/Entity
        #region Functional
        #region Moving
        private void StartMove()
        {
            if (Unit == null)
                return;

            var area = BuyableClickersManager.Instance.GetNearestArea(this);

            // A unit outside its nearest area is first placed at a random point inside it.
            if (!area.Contains(ViewObjectPosition))
                ViewObjectPosition = area.GetRandomPoint();

            if (!IsHungry)
            {
                if (Unit.IsMoving) return;

                Unit.MoveAroundGlobal(area.center, area.size.xz());
            }
            else
            {
                // A hungry unit stands still: its walk is stopped, or, if it was not moving, its
                // appearance is told to stop.
                if (Unit.IsMoving)
                {
                    Unit.StopWalking();
                }
                else
                {
                    Unit.appearance.OnStop();
                }
            }
        }
        #endregion Moving
        #region Recipe
        private void DoStartJob(ItemCraftData _recipe)
        {
            // Charges are refilled before StartJob, so the override takes its non-zero branch.
            // With ChargesMax 20, the job is queued and Charges ends at 19.
            Charges = ChargesMax;
            StartJob(_recipe);
            // The first job after feeding is set to end 3 units of Tools.Clocks.time from now.
            jobs.GetCurrentJob().endingTime = Tools.Clocks.time + 3;

            if (Unit != null)
            {
                Unit.StopWalking();

                if (anim != null)
                {
                    anim.ResetTrigger("Idle");
                    anim.ResetTrigger("Move");
                    anim.SwitchToState("Feed");
                }

                UpdateFocus();
            }
        }

        public override bool StartJob(ItemCraftData _recipe)
        {
            if (jobs.GotJob())
                return false;

            if (_recipe == null)
            {
                Debug.LogError("Recipe not found for " + EntityData.name);
                return false;
            }

            // With no charges left, the job is a feeding. Ingredients come from the inventory, or
            // else Payment is offered and the job starts only in its accept callback.
            if (Charges == 0)
            {
                if (!Player.Items.RemoveItems(_recipe.Components, ViewGameObject, StatisticTag.RECIPE))
                {
                    Payment.Pay(_recipe.Components, StatisticTag.START_PRODUCE, () =>
                    {
                        DoStartJob(_recipe);
                        AudioController.Play("exp");
                    }, null, ViewGameObject);

                    // False here means the job has not started yet; it may still start if the
                    // payment is accepted.
                    return false;
                }

                AudioController.Play("exp");
                DoStartJob(_recipe);
                return true;
            }
            jobs.AddJob(_recipe);
            Charges--;

            return true;
        }

        public override bool StartJob(ItemData _item)
        {
            var recipe = jobs.Settings.RecipeList.First();

            // Only items that are ingredients of the first recipe can start a job; any other item
            // is refused.
            if (recipe == null || recipe.Components.Find(_t => _t.Data == _item) == null)
            {
                return false;
            }

            return StartJob();
        }
        #endregion Recipe
        #region BaseClass
        public override JsonObject Serialize()
        {
            JsonObject json = base.Serialize();
            json["c"] = Charges;

            return json;
        }

        public override void Deserialize(JsonObject _data)
        {
            base.Deserialize(_data);
            // A save without c gets one less than the maximum, for example 19 with the default 20.
            // The setter runs, so focus and animation update.
            Charges = JSONHelper.Get(_data, "c", ChargesMax - 1);
        }
        #endregion BaseClass
        #endregion Functional
    }
}

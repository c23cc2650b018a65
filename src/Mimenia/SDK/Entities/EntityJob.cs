using Mimenia.SDK.Tools;

namespace Mimenia.SDK.Entities
{
    /// <summary> A job of a job queue: the item made, how long it takes and when it ends </summary>
    public class EntityJob : EntityProduction
    {
        /// <summary> Seconds of work </summary>
        public int Length;
        /// <summary> The unix time at which the job ends; 0 while it waits in the queue </summary>
        public long endingTime;

        public EntityJob()
        {
        }

        public EntityJob(ItemCraftData _recipe) : base(_recipe)
        {
            Length = _recipe.Time;
        }

        public bool IsStarted => endingTime > 0;

        /// <summary> Seconds left; the whole length while it waits in the queue </summary>
        public int Timer => IsStarted ? (int) System.Math.Max(0, endingTime - Clocks.time) : Length;

        public void Begin()
        {
            endingTime = Clocks.time + Length;
        }

        public override JsonObject Serialize()
        {
            var json = base.Serialize();
            json["l"] = Length;
            json["e"] = endingTime;
            return json;
        }

        public override void Deserialize(JsonObject _data)
        {
            base.Deserialize(_data);
            Length = _data.Get("l", 0);
            endingTime = _data.Get("e", 0L);
        }
    }
}

/*
 * A producer that asks for a new job through StartJob on Start, after deserialization, and each
 * time its drops are claimed; a ComponentMapObject is required.
 */
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Road;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.SceneManagement;
using Mimenia.SDK.Entities;

namespace Mimenia.SDK.Entities
{
	[RequireComponent(typeof(ComponentMapObject))]
	public class EntityHouse : EntityProducer
	{
        protected override void Init()
        {
            base.Init();
            jobs.OnDropsClaimed += (_data) => StartJob();
        }

        public override void Start()
		{
			base.Start();

			StartJob();
		}

		public override void Deserialize(JsonObject _data)
		{
			base.Deserialize(_data);

			StartJob();
		}
	}
}

using JetBrains.Annotations;
using UnityEngine;

namespace Mimenia.SDK
{
    /// <summary>
    /// A part of the player's profile. Each subtype saves itself under its NameShort and lives on a
    /// child object of the Player named by its NameFull.
    /// </summary>
    public abstract class PlayerStored : MonoBehaviour
    {
        public const string NameShort = "ps";
        public const string NameFull = "Player Stored";

        public Player Player { get; set; }

        public string GetNameShort()
        {
            return GetType().GetStaticFieldValue<string>("NameShort");
        }

        public string GetNameFull()
        {
            return GetType().GetStaticFieldValue<string>("NameFull");
        }

        public virtual void OnActivated()
        {
            enabled = true;
        }

        public virtual void OnDeactivated()
        {
            enabled = false;
        }

        public virtual bool CanSave()
        {
            return enabled;
        }

        /// <summary> Called on every part before any of them deserializes </summary>
        public virtual void BeforeDeserialize()
        {
        }

        public abstract JsonObject Serialize();

        /// <summary> _data is null when the profile holds nothing for this part </summary>
        public abstract void Deserialize([CanBeNull] JsonObject _data);
    }

    /// <summary> A part that the Player doesn't create by itself </summary>
    public abstract class PlayerStoredOptional : PlayerStored
    {
    }
}

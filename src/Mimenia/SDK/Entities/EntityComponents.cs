using System;
using System.Collections.Generic;
using Mimenia.SDK.GUI;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
    /// <summary> A part of an entity; its per-entity state is its data, its shared setup the entity data's settings </summary>
    public abstract class EntityComponent : MonoBehaviour
    {
        public abstract object GetData();

        /// <summary> Makes the data of this entity </summary>
        public abstract void Setup(EntityBase _entity);
    }

    #region Animator
    public class ComponentAnimator : EntityComponent
    {
        public ComponentAnimatorData Data { get; private set; }
        public override object GetData() => Data;
        public override void Setup(EntityBase _entity) => Data = new ComponentAnimatorData();
    }

    /// <summary> Parameters and the state for the view's Animator; kept while there is no view </summary>
    public class ComponentAnimatorData
    {
        private Animator animator;
        private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        private string state;
        private bool isEnabled = true;

        /// <summary> Hands the kept parameters to the animator of a new view </summary>
        public void Bind(Animator _animator)
        {
            animator = _animator;
            if (animator == null)
                return;
            animator.enabled = isEnabled;
            foreach (var pair in bools)
                animator.SetBool(pair.Key, pair.Value);
            if (state != null)
                animator.Play(state);
        }

        public void SetBool(string _name, bool _value)
        {
            bools[_name] = _value;
            if (animator != null)
                animator.SetBool(_name, _value);
        }

        public void SetTrigger(string _name)
        {
            if (animator != null)
                animator.SetTrigger(_name);
        }

        public void ResetTrigger(string _name)
        {
            if (animator != null)
                animator.ResetTrigger(_name);
        }

        public void SwitchToState(string _state)
        {
            state = _state;
            if (animator != null)
                animator.Play(_state);
        }

        public void SetEnable(bool _isEnabled)
        {
            isEnabled = _isEnabled;
            if (animator != null)
                animator.enabled = _isEnabled;
        }
    }
    #endregion

    #region Map object
    public class ComponentMapObject : EntityComponent
    {
        public ComponentMapObjectData Data { get; private set; }
        public override object GetData() => Data;
        public override void Setup(EntityBase _entity) => Data = new ComponentMapObjectData(_entity);
    }

    public class ComponentMapObjectSettings
    {
        /// <summary> Footprint on the map </summary>
        public Vector3 Size = Vector3.one;
        public float TentHeight;
        /// <summary> The window that a tap opens when nothing else takes it </summary>
        public string Window;
        /// <summary> The view animator's trigger when something is dropped on the object </summary>
        public string DropTrigger;
        /// <summary> The rule for where a dragged object may be dropped ("road"); none for any place </summary>
        private readonly string dragLogic;

        public ComponentMapObjectSettings(JsonObject _data)
        {
            Size = ContentFields.Vector(_data.Get<JsonArray>("size"), Vector3.one);
            TentHeight = _data.Get("tent", Size.y);
            Window = _data.Get<string>("window");
            DropTrigger = _data.Get<string>("dropTrigger");
            dragLogic = _data.Get<string>("drag");
        }

        /// <summary> Whether the object of an entity kind may stand on a node (the grid node, the kind, the dragged MapObject); null when any node will do </summary>
        public Func<object, EntityData, object, bool> GetDragLogic()
        {
            switch (dragLogic)
            {
                case "road":
                    return IsFreeAndUnlocked;
                default:
                    return null;
            }
        }

        /// <summary> Every cell under the footprint centred on the node is free and in an unlocked zone </summary>
        private static bool IsFreeAndUnlocked(object _node, EntityData _entity, object _mapObject)
        {
            Vector3 size = _entity.GetSettings<ComponentMapObjectSettings>().Size;
            foreach (var node in MapSimple.Instance.NodesIn(Map.SnapToNavGrid((Vector3) ((Pathfinding.GraphNode) _node).position, size), size))
            {
                Vector3 point = (Vector3) node.position;
                Area area = AreaManager.FindArea(point);
                if (area == null || !area.Unlocked || MapSimple.Instance.ObjectGet(point) != null)
                    return false;
            }
            return true;
        }
    }

    /// <summary> The entity as an object on the map: taps, selection, dragging </summary>
    public class ComponentMapObjectData
    {
        public readonly EntityBase Entity;
        public MapObject mapObject;
        public bool IsDraggable;
        public bool IsDynamic;
        public bool FocusOnTap = true;
        public Vector3 MapSize;
        public Vector3? CustomMapSize;
        /// <summary> Whether a drag may end on a node (the grid node, the entity kind, the dragged MapObject); null when any node will do </summary>
        public Func<object, EntityData, object, bool> IsNodeAvailable;

        /// <summary>
        /// Asked in turn on a selection with whether the object is clickable; the first that returns
        /// true takes the selection.
        /// </summary>
        public event Func<bool, bool> OnSelectFirst;

        private readonly Dictionary<object, KeyValuePair<bool, int>> clickable = new Dictionary<object, KeyValuePair<bool, int>>();

        public ComponentMapObjectData(EntityBase _entity)
        {
            Entity = _entity;
            var settings = _entity.GetSettings<ComponentMapObjectSettings>();
            MapSize = settings != null ? settings.Size : Vector3.one;
        }

        /// <summary> Whether taps reach the object: the request of the highest priority decides </summary>
        public bool IsClickable
        {
            get
            {
                bool result = true;
                int priority = int.MinValue;
                foreach (var request in clickable.Values)
                {
                    if (request.Value >= priority)
                    {
                        priority = request.Value;
                        result = request.Key;
                    }
                }
                return result;
            }
        }

        /// <summary> _owner asks that the object be clickable (or not) with a priority </summary>
        public void IsClickableSet(object _owner, bool requiredOnFinalSelection, int _priority = 0)
        {
            clickable[_owner] = new KeyValuePair<bool, int>(requiredOnFinalSelection, _priority);
        }

        /// <summary> A selection of the object (a tap) </summary>
        public void OnObjectSelect()
        {
            bool final = IsClickable;
            if (OnSelectFirst != null)
            {
                foreach (Func<bool, bool> handler in OnSelectFirst.GetInvocationList())
                {
                    if (handler(final))
                        return;
                }
            }
            if (!final)
                return;
            var settings = Entity.GetSettings<ComponentMapObjectSettings>();
            if (settings == null || string.IsNullOrEmpty(settings.Window) || GUIManager.Instance == null)
                return;
            foreach (var window in GUIManager.Instance.Windows)
            {
                if (window.GetType().Name == settings.Window)
                {
                    window.Open(Entity);
                    return;
                }
            }
            Debug.LogError("No window " + settings.Window + " for " + Entity.EntityData.name);
        }
    }
    #endregion
}

using System;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
    /// <summary> A script on an entity's view that learns its entity when the view is made </summary>
    public interface IEntityView
    {
        void Init(EntityBase _base, EntityData _data);
    }

    /// <summary>
    /// An object of the player's map. It lives on its own GameObject under the EntitiesController
    /// with its components; what the player sees of it is its view object.
    /// </summary>
    public class EntityBase : MonoBehaviour
    {
        /// <summary> A view was shown (true) or removed (false) </summary>
        public static event Action<EntityView, bool> OnEntityVisibility;

        public int ID { get; private set; }
        public EntityData EntityData { get; private set; }
        public EntitiesController Controller { get; private set; }
        public Player Player => Controller.Player;
        /// <summary> The name of the view object on the map </summary>
        public string Name { get; private set; }

        public EntityView ViewObject { get; private set; }
        public GameObject ViewGameObject => ViewObject != null ? ViewObject.gameObject : null;
        public Transform ViewObjectTransform => ViewObject != null ? ViewObject.transform : null;

        private Vector3 position;
        public Vector3 ViewObjectPosition
        {
            get { return ViewObject != null ? ViewObject.transform.position : position; }
            set
            {
                position = value;
                if (ViewObject != null)
                    ViewObject.transform.position = value;
            }
        }

        /// <summary> Where the bubbles over the object hang </summary>
        public Transform BubbleNode
        {
            get
            {
                var map = GetData<ComponentMapObjectData>();
                return map != null && map.mapObject != null ? map.mapObject.BubbleNode : ViewObjectTransform;
            }
        }

        private EntityState state;
        public EntityState CurrentEntityState
        {
            get { return state; }
            set { state = OnStateChanged(value); }
        }

        /// <summary> The state that is kept when _newState is set </summary>
        protected virtual EntityState OnStateChanged(EntityState _newState)
        {
            return _newState;
        }

        /// <summary> Makes an entity of _data on the active player's map </summary>
        public static EntityBase Create(EntityData _data, Vector3 _position)
        {
            return Player.Active.Entities.CreateEntity(_data, -1, _position, null);
        }

        /// <summary> Called by the controller right after AddComponent </summary>
        public void Setup(EntitiesController _controller, EntityData _data, int _id, Vector3 _position, string _name)
        {
            Controller = _controller;
            EntityData = _data;
            ID = _id;
            position = _position;
            Name = _name;
            _data.ApplyFields(this);
            Init();
        }

        /// <summary> Makes the data of the components; subclasses take their data after base.Init() </summary>
        protected virtual void Init()
        {
            foreach (var component in GetComponents<EntityComponent>())
                component.Setup(this);
            var jobs = GetData<ComponentJobQueueData>();
            var map = GetData<ComponentMapObjectData>();
            if (jobs != null && map != null)
                map.OnSelectFirst += jobs.ClaimOnTap;
        }

        /// <summary> Runs after the entity's saved state is loaded; shows the entity </summary>
        public virtual void Start()
        {
            if (ViewObject == null)
                ViewObjectCreate();
        }

        /// <summary> Shows the entity once it has been built </summary>
        public virtual void OnBuilt()
        {
            ViewObjectCreate();
        }

        public T GetData<T>() where T : class
        {
            foreach (var component in GetComponents<EntityComponent>())
            {
                if (component.GetData() is T data)
                    return data;
            }
            return null;
        }

        public T GetSettings<T>() where T : class
        {
            return EntityData.GetSettings<T>();
        }

        public T GetViewComponent<T>()
        {
            return ViewObject != null ? ViewObject.GetComponentInChildren<T>(true) : default(T);
        }

        #region View
        public GameObject ViewObjectCreate()
        {
            return ViewObjectCreate(EntityData);
        }

        /// <summary> Makes the view object (of another entity's look when _entity is not its own) </summary>
        public GameObject ViewObjectCreate(EntityData _entity)
        {
            ViewObjectDestroy();
            var go = ViewObjectInstantiate(_entity);
            if (go == null)
                return null;
            go.name = Name;
            go.transform.SetParent(Controller.MapRoot, false);
            go.transform.position = position;
            ViewObject = go.GetComponent<EntityView>() ?? go.AddComponent<EntityView>();
            ViewObject.Entity = this;
            go.SetActive(true);

            var map = GetData<ComponentMapObjectData>();
            if (map != null)
            {
                map.mapObject = go.GetComponent<MapObject>();
                if (map.mapObject != null)
                    map.mapObject.Data = map;
            }
            var anims = GetData<ComponentAnimatorData>();
            if (anims != null)
                anims.Bind(go.GetComponentInChildren<Animator>(true));
            foreach (var view in go.GetComponentsInChildren<IEntityView>(true))
                view.Init(this, EntityData);

            OnViewEnable();
            return go;
        }

        protected virtual GameObject ViewObjectInstantiate(EntityData _entity)
        {
            return _entity.CreateView();
        }

        public void ViewObjectDestroy()
        {
            if (ViewObject == null)
                return;
            position = ViewObject.transform.position;
            OnViewDisable();
            var anims = GetData<ComponentAnimatorData>();
            if (anims != null)
                anims.Bind(null);
            var map = GetData<ComponentMapObjectData>();
            if (map != null)
                map.mapObject = null;
            UnityEngine.Object.Destroy(ViewObject.gameObject);
            ViewObject = null;
        }

        protected virtual void OnViewEnable()
        {
            OnEntityVisibility.Execute(ViewObject, true);
        }

        protected virtual void OnViewDisable()
        {
            OnEntityVisibility.Execute(ViewObject, false);
        }
        #endregion

        /// <summary> Removes the entity from the map; _isClearing when the whole map is cleared </summary>
        public virtual void Destroy(bool _isClearing = false, bool _removeViewObject = true)
        {
            if (!_isClearing)
                Controller.Remove(this);
            if (_removeViewObject)
                ViewObjectDestroy();
            UnityEngine.Object.Destroy(gameObject);
        }

        #region Save / Load
        public virtual JsonObject Serialize()
        {
            var json = new JsonObject
            {
                {"e", EntityData.id},
                {"p", ContentFields.Array3(ViewObjectPosition)}
            };
            if (state != EntityState.NONE)
                json["st"] = (int) state;
            var jobs = GetData<ComponentJobQueueData>();
            if (jobs != null)
                json["j"] = jobs.Serialize();
            return json;
        }

        /// <summary> _data is null when nothing was saved for the entity </summary>
        public virtual void Deserialize(JsonObject _data)
        {
            if (_data == null)
                return;
            ViewObjectPosition = ContentFields.Vector(_data.Get<JsonArray>("p"), ViewObjectPosition);
            state = (EntityState) _data.Get("st", 0);
            var jobs = GetData<ComponentJobQueueData>();
            if (jobs != null && _data.ContainsKey("j"))
                jobs.Deserialize(_data.Get<JsonObject>("j"));
        }
        #endregion
    }
}

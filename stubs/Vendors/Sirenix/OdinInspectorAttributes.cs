// Stand-in for the Sirenix Odin Inspector SDK (namespace Sirenix.OdinInspector).
// Only the inspector attributes that src/ uses and does not define itself; they carry the values
// given at their use sites and have no behaviour, since there is no inspector outside the editor.
// (CustomEnumFlags, FoldoutClass, NullSuffixLabel, PropertyFoldoutGroup and Time live in src/.)
using System;

namespace Sirenix.OdinInspector
{
    public enum ObjectFieldAlignment { Left, Center, Right }

    public enum InfoMessageType { None, Info, Warning, Error }

    public enum InlineEditorModes { GUIOnly, GUIAndHeader, GUIAndPreview, SmallPreview, LargePreview, FullEditor }

    public enum InlineEditorObjectFieldModes { Boxed, Foldout, Hidden, CompletelyHidden }

    /// <summary>Base of the layout-group attributes: a group path ("A/B") and a sort order.</summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public abstract class PropertyGroupAttribute : Attribute
    {
        public string GroupID;
        public string GroupName;
        public float Order;

        protected PropertyGroupAttribute(string _groupId, float _order = 0)
        {
            GroupID = _groupId;
            Order = _order;
            var slash = _groupId == null ? -1 : _groupId.LastIndexOf('/');
            GroupName = slash < 0 ? _groupId : _groupId.Substring(slash + 1);
        }
    }

    public class BoxGroupAttribute : PropertyGroupAttribute
    {
        public BoxGroupAttribute(string _group) : base(_group) { }
    }

    public class FoldoutGroupAttribute : PropertyGroupAttribute
    {
        public bool Expanded;

        public FoldoutGroupAttribute(string _groupName, int _order = 0) : base(_groupName, _order) { }

        public FoldoutGroupAttribute(string _groupName, bool _expanded, int _order = 0) : base(_groupName, _order)
        {
            Expanded = _expanded;
        }
    }

    public class HorizontalGroupAttribute : PropertyGroupAttribute
    {
        public float Width;
        public int MarginLeft;
        public int MarginRight;

        public HorizontalGroupAttribute(string _group, float _width = 0, int _marginLeft = 0, int _marginRight = 0, float _order = 0)
            : base(_group, _order)
        {
            Width = _width;
            MarginLeft = _marginLeft;
            MarginRight = _marginRight;
        }
    }

    public class VerticalGroupAttribute : PropertyGroupAttribute
    {
        public VerticalGroupAttribute(string _group, float _order = 0) : base(_group, _order) { }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class ReadOnlyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public class HideInEditorModeAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public class ShowInInspectorAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public class RequiredAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public class HideLabelAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public class DisplayAsStringAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public class HideMonoScriptAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public class HideReferenceObjectPickerAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public class LabelTextAttribute : Attribute
    {
        public string Text;

        public LabelTextAttribute(string _text)
        {
            Text = _text;
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class ValueDropdownAttribute : Attribute
    {
        /// <summary>Name of the member that lists the choices.</summary>
        public string MemberName;

        public ValueDropdownAttribute(string _memberName)
        {
            MemberName = _memberName;
        }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class InfoBoxAttribute : Attribute
    {
        public string Message;
        public InfoMessageType InfoMessageType;

        public InfoBoxAttribute(string _message, InfoMessageType _type = InfoMessageType.Info)
        {
            Message = _message;
            InfoMessageType = _type;
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class PreviewFieldAttribute : Attribute
    {
        public float Height;
        public ObjectFieldAlignment Alignment;

        public PreviewFieldAttribute(ObjectFieldAlignment _alignment)
        {
            Alignment = _alignment;
        }

        public PreviewFieldAttribute(float _height, ObjectFieldAlignment _alignment)
        {
            Height = _height;
            Alignment = _alignment;
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class InlineEditorAttribute : Attribute
    {
        public InlineEditorModes DrawMode;
        public InlineEditorObjectFieldModes ObjectFieldMode;

        public InlineEditorAttribute(InlineEditorModes _mode = InlineEditorModes.GUIOnly,
            InlineEditorObjectFieldModes _objectFieldMode = InlineEditorObjectFieldModes.Boxed)
        {
            DrawMode = _mode;
            ObjectFieldMode = _objectFieldMode;
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class DisableContextMenuAttribute : Attribute
    {
        public bool DisableForMember;
        public bool DisableForCollectionElements;

        public DisableContextMenuAttribute(bool _disableForMember = true, bool _disableCollectionElements = false)
        {
            DisableForMember = _disableForMember;
            DisableForCollectionElements = _disableCollectionElements;
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class ListDrawerSettingsAttribute : Attribute
    {
        public bool DraggableItems = true;
        public bool HideAddButton;
        public bool HideRemoveButton;
        public bool Expanded;
        public bool ShowItemCount = true;
        public bool AlwaysAddDefaultValue;
        public int NumberOfItemsPerPage;
        public string ListElementLabelName;
        public string CustomRemoveIndexFunction;
        public string OnTitleBarGUI;
    }

    [AttributeUsage(AttributeTargets.All)]
    public class TableListAttribute : Attribute
    {
        public bool ShowPaging;
        public int NumberOfItemsPerPage;
        public bool AlwaysExpanded;
    }
}

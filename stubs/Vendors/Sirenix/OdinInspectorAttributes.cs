// Stand-in for the Sirenix Odin Inspector SDK (namespace Sirenix.OdinInspector).
// Only the inspector attributes that src/ uses and does not define itself; they have no behaviour and
// keep only what the use sites set by name, since there is no inspector outside the editor.
// (CustomEnumFlags, FoldoutClass, NullSuffixLabel, PropertyFoldoutGroup and Time live in src/.)
using System;

namespace Sirenix.OdinInspector
{
    /// <summary>
    /// Each of these enums keeps one member here, while Odin's own enums have more, such as Center
    /// and Right for ObjectFieldAlignment and Warning and Error for InfoMessageType.
    /// </summary>
    public enum ObjectFieldAlignment { Left }

    public enum InfoMessageType { Info }

    public enum InlineEditorModes { GUIOnly }

    public enum InlineEditorObjectFieldModes { Hidden }

    /// <summary>Base of the layout-group attributes: a group path ("A/B") and a sort order.</summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public abstract class PropertyGroupAttribute : Attribute
    {
        /// <summary>
        /// The group id and order are dropped here, while Odin's constructor keeps them as GroupID
        /// and Order so the inspector can build groups; the other constructors in this stub drop
        /// their arguments the same way.
        /// </summary>
        protected PropertyGroupAttribute(string _groupId, float _order = 0) { }
    }

    public class BoxGroupAttribute : PropertyGroupAttribute
    {
        public BoxGroupAttribute(string _group) : base(_group) { }
    }

    public class FoldoutGroupAttribute : PropertyGroupAttribute
    {
        public FoldoutGroupAttribute(string _groupName, int _order = 0) : base(_groupName, _order) { }

        public FoldoutGroupAttribute(string _groupName, bool _expanded, int _order = 0) : base(_groupName, _order) { }
    }

    public class HorizontalGroupAttribute : PropertyGroupAttribute
    {
        public HorizontalGroupAttribute(string _group, float _width = 0, int _marginLeft = 0, int _marginRight = 0, float _order = 0)
            : base(_group, _order) { }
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
        public LabelTextAttribute(string _text) { }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class ValueDropdownAttribute : Attribute
    {
        public ValueDropdownAttribute(string _memberName) { }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class InfoBoxAttribute : Attribute
    {
        public InfoBoxAttribute(string _message, InfoMessageType _type) { }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class PreviewFieldAttribute : Attribute
    {
        public float Height;

        public PreviewFieldAttribute(ObjectFieldAlignment _alignment) { }

        public PreviewFieldAttribute(float _height, ObjectFieldAlignment _alignment) { }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class InlineEditorAttribute : Attribute
    {
        public InlineEditorAttribute(InlineEditorModes _mode, InlineEditorObjectFieldModes _objectFieldMode) { }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class DisableContextMenuAttribute : Attribute
    {
        public DisableContextMenuAttribute(bool _disableForMember, bool _disableCollectionElements) { }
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

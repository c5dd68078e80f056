using System;

namespace Seltalia.Shared
{
    // Attributes the template editor, the validators and the serializers read by reflection
    // (GenericAccessExtensions, SynchItemServer, NOMServer, ForwardToSerializer). Most only mark.

    /// <summary>Not shown in the editor (GenericAccessExtensions.IsHidden).</summary>
    [AttributeUsage(AttributeTargets.All)]
    public class Hidden : Attribute
    {
    }

    /// <summary>Not shown at all, not even in the advanced view (GenericAccessExtensions.IsHiddenCompletely).</summary>
    [AttributeUsage(AttributeTargets.All)]
    public class HiddenCompletely : Attribute
    {
    }

    /// <summary>
    /// Hidden while the sibling Property has Value (compared as string), or, with one argument,
    /// while the static bool Function(IPropertyAccess) ("Type.Method" or a method of the parent) returns true.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class HiddenIf : Attribute
    {
        public string Property;
        public string Value;
        public string Function;

        public HiddenIf(string function)
        {
            this.Function = function;
        }

        public HiddenIf(string property, string value)
        {
            this.Property = property;
            this.Value = value;
        }
    }

    /// <summary>Hidden unless the sibling Property has Value (compared as string).</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class HiddenUnless : Attribute
    {
        public string Property;
        public string Value;

        public HiddenUnless(string property, string value)
        {
            this.Property = property;
            this.Value = value;
        }
    }

    /// <summary>A template value that instances do not change; it may not be synched (SynchItemServer).</summary>
    [AttributeUsage(AttributeTargets.All)]
    public class ConstantAttribute : Attribute
    {
    }

    /// <summary>Overrides Constant where a base or the type would make the value constant.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public class NoConstantAttribute : Attribute
    {
    }

    /// <summary>A component that the entity of the marked component (or referenced value) must have.</summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class EvilRequireComponentAttribute : Attribute
    {
        public Type Type;

        public EvilRequireComponentAttribute(Type type)
        {
            this.Type = type;
        }
    }

    /// <summary>The referenced value must derive from or implement Type.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public class NeedsInterfaceOrBaseAttribute : Attribute
    {
        public Type Type;

        public NeedsInterfaceOrBaseAttribute(Type type)
        {
            this.Type = type;
        }
    }

    /// <summary>The referenced value must be of exactly Type.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class NeedsExactTypeAttribute : Attribute
    {
        public Type Type;

        public NeedsExactTypeAttribute(Type type)
        {
            this.Type = type;
        }
    }

    /// <summary>On an R* stub: names the client class the stub forwards to (NOMServer, TypeUtils.GetNonRemote).</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class RemoteStubForAttribute : Attribute
    {
        public string ClassName;

        public RemoteStubForAttribute(string className)
        {
            this.ClassName = className;
        }
    }

    /// <summary>Serialize the type through one of its properties (ForwardToSerializer).</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class ForwardSerializeToAttribute : Attribute
    {
        public string PropertyName;

        public ForwardSerializeToAttribute(string propertyName)
        {
            this.PropertyName = propertyName;
        }
    }

    /// <summary>The value may be edited in place (a new instance of Type, or MonoBehaviours) instead of referencing a template.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class AllowInplaceAttribute : Attribute
    {
        public Type Type;
        public bool MonoBehaviours;
        public bool HideLabel;

        public AllowInplaceAttribute()
        {
        }

        public AllowInplaceAttribute(Type type)
        {
            this.Type = type;
        }
    }

    /// <summary>The editor may create a new asset for the reference.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class AllowNewAttribute : Attribute
    {
        public string AssetFolder;
        public string AssetNameHint;
    }

    /// <summary>Editor gizmo: draws the value as a radius in the colour "r,g,b".</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class EditorRadiusAttribute : Attribute
    {
        public string Color;
        public string Label;
        public string Property;
        public string CenterProperty;

        public EditorRadiusAttribute(string color)
        {
            this.Color = color;
        }
    }

    /// <summary>Declares a global script variable of Type on a scripting class.</summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class GlobalScriptVariableAttribute : Attribute
    {
        public Type Type;
    }

    /// <summary>A position stored relative to its entity.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class RelativePositionAttribute : Attribute
    {
        public bool OnlyWhenNotPlaying;
    }

    /// <summary>Editor label of list entries: from a property (Property), a Function, an Enum or a Constant.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class LabelFromAttribute : Attribute
    {
        public string Property;
        public string Function;
        public Type Enum;
        public string Constant;

        public LabelFromAttribute()
        {
        }

        public LabelFromAttribute(string property)
        {
            this.Property = property;
        }
    }

    /// <summary>Which animation names the editor offers.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SpecialAnimationNameAttribute : Attribute
    {
        public bool UseSkillMaster;
        public bool UseScriptEntity;
    }

    /// <summary>Which cast animations the editor offers.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class CastAnimationIndexAttribute : Attribute
    {
        public bool CanUseSingle;
        public bool CanUseLooped;
    }

    /// <summary>Editor snapping step.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SnapAttribute : Attribute
    {
        public float By;
    }

    /// <summary>How the editor shows a null value: the result of Function.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class DisplayNullUsingFunctionAttribute : Attribute
    {
        public string Function;

        public DisplayNullUsingFunctionAttribute(string function)
        {
            this.Function = function;
        }
    }

    /// <summary>The values the editor offers come from Function.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ChoicesAttribute : Attribute
    {
        public string Function;

        public ChoicesAttribute(string function)
        {
            this.Function = function;
        }
    }

    // Markers without data.
    [AttributeUsage(AttributeTargets.All)] public class ExpectedSceneChangedAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public class AllowNullAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public class NoAllowNullAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public class OnceAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public class OwnChildAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public class OwnComponentAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public class NoSceneTemplatesAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public class NoAllowAbstractAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public class RequireValidOwnerAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public class NoAllowInvalidOwnerAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public class RequireHumanOrNeutralOwnerInSceneAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public class RequireCanNotMoveAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public class AllowChildSceneViewAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public class AllowSceneViewOnlyTemplateAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public class AllowInvalidTileAreaAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public class ServerContextMenuAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public class NoReorderAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public class NoListAddRemoveAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public class ListAccumulateAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public class MonsterSpawnIndexAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public class ShowInInspectorAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public class HideInSceneAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public class SpriteAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public class NoCompletePropertyInherit : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public class AdvancedAllowNoFilterAttribute : Attribute { }
    /// <summary>The string (or strings) name unit types (UnitType component); the editor offers the known ones.</summary>
    [AttributeUsage(AttributeTargets.All)] public class UnitTypeAttribute : Attribute { }
}

namespace Seltalia.Shared.Patching
{
    /// <summary>Marks members kept for diagnostics only.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public class DiagDebugAttribute : Attribute
    {
    }
}

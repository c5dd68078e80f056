/*
 * Defines attributes that bind static fields to string settings and convert them to typed values.
 * Each ConfigItem subclass holds a key, a description and usually a default. SetValue looks up the
 * key in lowercase in a dictionary, runs the subclass's ParseValue and writes the result into a
 * static field through reflection. A missing key gives the default, and text that cannot be parsed
 * is logged through Logging.Error and also gives the default. GetValue and IsDefault read the same
 * static field back for display and comparison.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Seltalia;
using Seltalia.Shared;
using Logging = Seltalia.Shared.LogSystem.Logging;

namespace Seltalia.Internal.Shared
{
    /// <summary>
    /// Carries no data, so only its presence on a member can carry meaning.
    /// </summary>
    class CloudConfig : Attribute
    {

    }

    /// <summary>
    /// Base for all typed settings; its constructor is protected, so only subclasses are created.
    /// </summary>
    class ConfigItem : Attribute
    {
        public readonly string Key;
        public readonly string Description;

        protected ConfigItem(string key, string description)
        {
            Key = key;
            Description = description;
        }

        /// <summary>
        /// The base version parses nothing and returns null, which SetValue would then store in the
        /// field.
        /// </summary>
        protected virtual object ParseValue(string value)
        {
            return null;
        }

        internal void SetValue(FieldInfo fi, Dictionary<string, string> config)
        {
            string value;
            // Only the lowercase key is looked up, so the dictionary must be keyed in lowercase;
            // on a miss, value stays null and ParseValue falls back to its default.
            config.TryGetValue(Key.ToLowerInvariant(), out value);
            // The null target means fi must be a static field, and the parsed object has to be
            // assignable to the field's type, e.g. a boxed ushort for a ushort field.
            fi.SetValue(null, ParseValue(value));
        }

        /// <summary>
        /// Formats the current static value with ToString, writing the text null for a null value.
        /// </summary>
        public string GetValue(FieldInfo fi)
        {
            object v = fi.GetValue(null);
            return (v == null) ? "null" : (v.ToString());
        }

        /// <summary>
        /// Overrides compare the field to their default with object.Equals, which compares boxed
        /// numbers by value.
        /// </summary>
        public virtual bool IsDefault(FieldInfo fi)
        {
            return false;
        }
    }

    class StringConfigItem : ConfigItem
    {
        private readonly string DefaultValue;

        internal StringConfigItem(string key, string defaultValue, string description)
            : base(key, description)
        {
            DefaultValue = defaultValue;
        }

        /// <summary>
        /// Only a missing key gives the default; an empty string is kept as an empty string.
        /// </summary>
        protected override object ParseValue(string value)
        {
            if (value == null)
            {
                return DefaultValue;
            }
            else
            {
                return value;
            }
        }

        public override bool IsDefault(FieldInfo fi)
        {
            object value = fi.GetValue(null);
            return Equals(value, DefaultValue);
        }
    }

    class BoolConfigItem : ConfigItem
    {
        private readonly bool DefaultValue;

        internal BoolConfigItem(string key, bool defaultValue, string description)
            : base(key, description)
        {
            DefaultValue = defaultValue;
        }

        protected override object ParseValue(string value)
        {
            if (value == null)
            {
                return DefaultValue;
            }
            // 0 and 1 must match exactly, while false and true go through Utils.EqualsIgnoreCase;
            // anything else, such as yes, is logged and gives the default.
            if (value == "0" || Utils.EqualsIgnoreCase(value, "false"))
            {
                return false;
            }
            if (value == "1" || Utils.EqualsIgnoreCase(value, "true"))
            {
                return true;
            }
            Logging.Error("Cannot parse bool config: {0} = {1} (valid strings: 0 1 false true)", Key, value);
            return DefaultValue;
        }

        public override bool IsDefault(FieldInfo fi)
        {
            object value = fi.GetValue(null);
            return Equals(value, DefaultValue);
        }
    }

    class BoolNConfigItem : ConfigItem
    {
        private readonly bool? DefaultValue;

        /// <summary>
        /// Leaves DefaultValue null, so a missing key stores null in the field.
        /// </summary>
        internal BoolNConfigItem(string key, string description)
            : base(key, description)
        {
        }

        internal BoolNConfigItem(string key, bool defaultValue, string description)
            : base(key, description)
        {
            DefaultValue = defaultValue;
        }

        /// <summary>
        /// Three-way setting: tokens are checked for false first, then for null, then for true;
        /// e.g. no gives false, dunnow gives null, and maybe is logged and gives the default.
        /// </summary>
        protected override object ParseValue(string value)
        {
            if (value == null)
            {
                return DefaultValue;
            }
            if (Utils.EqualsIgnoreCase(value, "0") || Utils.EqualsIgnoreCase(value, "false") || Utils.EqualsIgnoreCase(value, "no"))
            {
                return false;
            }
            if (Utils.EqualsIgnoreCase(value, "default") || Utils.EqualsIgnoreCase(value, "null") || Utils.EqualsIgnoreCase(value, "dunnow"))
            {
                return null;
            }
            if (Utils.EqualsIgnoreCase(value, "1") || Utils.EqualsIgnoreCase(value, "true") || Utils.EqualsIgnoreCase(value, "yes"))
            {
                return true;
            }
            Logging.Error("Cannot parse nullable bool config: {0} = {1}", Key, value);
            return DefaultValue;
        }

        public override bool IsDefault(FieldInfo fi)
        {
            object value = fi.GetValue(null);
            return Equals(value, DefaultValue);
        }
    }

    class UShortConfigItem : ConfigItem
    {
        private readonly ushort DefaultValue;

        internal UShortConfigItem(string key, ushort defaultValue, string description)
            : base(key, description)
        {
            DefaultValue = defaultValue;
        }

        protected override object ParseValue(string value)
        {
            if (value == null)
            {
                return DefaultValue;
            }
            ushort i;
            // TryParse rejects values outside 0 to 65535, so 70000 or -1 is logged and the default
            // is kept.
            if (ushort.TryParse(value, out i))
            {
                return i;
            }
            Logging.Error("Cannot parse ushort config: {0} = {1}", Key, value);
            return DefaultValue;
        }

        public override bool IsDefault(FieldInfo fi)
        {
            object value = fi.GetValue(null);
            return Equals(value, DefaultValue);
        }
    }

    class IntConfigItem : ConfigItem
    {
        private readonly int DefaultValue;

        internal IntConfigItem(string key, int defaultValue, string description)
            : base(key, description)
        {
            DefaultValue = defaultValue;
        }

        protected override object ParseValue(string value)
        {
            if (value == null)
            {
                return DefaultValue;
            }
            int i;
            // Parses with the current culture's number rules; an empty string fails here and ends
            // in the logged default, unlike in EnumConfigItem.
            if (int.TryParse(value, out i))
            {
                return i;
            }
            Logging.Error("Cannot parse int config: {0} = {1}", Key, value);
            return DefaultValue;
        }

        public override bool IsDefault(FieldInfo fi)
        {
            object value = fi.GetValue(null);
            return Equals(value, DefaultValue);
        }
    }

    class UIntConfigItem : ConfigItem
    {
        private readonly uint DefaultValue;

        internal UIntConfigItem(string key, uint defaultValue, string description)
            : base(key, description)
        {
            DefaultValue = defaultValue;
        }

        protected override object ParseValue(string value)
        {
            if (value == null)
            {
                return DefaultValue;
            }
            uint i;
            // Negative numbers fail TryParse for uint, so -5 is logged and gives the default.
            if (uint.TryParse(value, out i))
            {
                return i;
            }
            Logging.Error("Cannot parse uint config: {0} = {1}", Key, value);
            return DefaultValue;
        }

        public override bool IsDefault(FieldInfo fi)
        {
            object value = fi.GetValue(null);
            return Equals(value, DefaultValue);
        }
    }

    class FloatConfigItem : ConfigItem
    {
        private readonly float DefaultValue;

        internal FloatConfigItem(string key, float defaultValue, string description)
            : base(key, description)
        {
            DefaultValue = defaultValue;
        }

        /// <summary>
        /// Both parses have to fail before the value counts as invalid.
        /// </summary>
        protected override object ParseValue(string value)
        {
            if (value == null)
            {
                return DefaultValue;
            }
            float f;
            // The invariant culture is tried first, so a dot is always the decimal separator; a
            // value written in the machine's culture (GetValue), such as "0,5", still parses.
            if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out f) || float.TryParse(value, out f))
            {
                return f;
            }
            Logging.Error("Cannot parse float config: {0} = {1}", Key, value);
            return DefaultValue;
        }

        public override bool IsDefault(FieldInfo fi)
        {
            object value = fi.GetValue(null);
            return Equals(value, DefaultValue);
        }
    }

    /// <summary>
    /// Keeps the enum type, so one class serves every enum setting; the default is held as an
    /// object, and IsDefault only matches when the field equals that object.
    /// </summary>
    class EnumConfigItem : ConfigItem
    {
        public readonly Type EnumType;
        public readonly object DefaultValue;

        internal EnumConfigItem(string key, Type type, object defaultValue, string description)
            : base(key, description)
        {
            Logging.Assert(type.IsEnum);
            EnumType = type;
            DefaultValue = defaultValue;
        }

        protected override object ParseValue(string value)
        {
            // Empty text counts as missing here, so an empty entry gives the default without
            // logging.
            if (string.IsNullOrEmpty(value))
            {
                return DefaultValue;
            }
            try
            {
                // Parsing ignores case, and Enum.Parse also accepts numeric strings and
                // comma-separated names; any exception it throws is caught below, logged and
                // answered with the default.
                return Enum.Parse(EnumType, value, true);
            }
            catch
            {
                Logging.Error("Cannot parse enum({0}) config: {1} = {2}", EnumType.Name, Key, value);
                return DefaultValue;
            }
        }

        public override bool IsDefault(FieldInfo fi)
        {
            object value = fi.GetValue(null);
            return Equals(value, DefaultValue);
        }
    }
}

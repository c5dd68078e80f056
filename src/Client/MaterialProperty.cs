using UnityEngine;

namespace Seltalia.Client
{
    /// <summary>
    /// Constant version of ShaderProperty
    /// </summary>
    public struct MaterialProperty
    {
        /// <summary>
        /// Shader property string name, like _MainTex, _Color, ...
        /// </summary>
        public readonly string name;

        /// <summary>
        /// Shader property ID for the given shader property
        /// </summary>
        public readonly int nameId;

        public MaterialProperty(string name)
        {
            this.name = name;
            // The ID is computed once at construction, so reusing the struct avoids repeated
            // string lookups.
            this.nameId = Shader.PropertyToID(name);
        }
    }
}

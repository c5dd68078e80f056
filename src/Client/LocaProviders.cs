/*
 * Two translation parameter providers: one answers from a flat key/value array, the other asks
 * each component of a GameObject in turn.
 */
using UnityEngine;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
    public class LocaProviderDirectReplacement : ILocaProviderGeneric
    {
        private string[] replacements;

        public LocaProviderDirectReplacement(string[] replacements)
        {
            this.replacements = replacements;
        }

        /// <summary>
        /// Reads the array as key/value pairs. For {"Count","5","Rank","2"}, GetLoca("Rank")
        /// returns "2"; an unknown key returns null.
        /// </summary>
        public string GetLoca(string param)
        {
            for (int i = 0; i < replacements.Length; i+=2)
            {
                if (replacements[i] == param)
                {
                    return replacements[i + 1];
                }
            }
            return null;
        }
    }

    public struct GameObjectLocaProvider : ILocaProviderGeneric
    {
        public GameObject go;

        public GameObjectLocaProvider(GameObject go)
        {
            this.go = go;
        }

        /// <summary>
        /// The first component that implements the interface and returns non-null wins, in
        /// GetComponents order.
        /// </summary>
        public string GetLoca(string param)
        {
            Component[] components = go.GetComponents<Component>();
            for (int i = 0; i < components.Length; i++)
            {
                if (components[i] is ILocaProviderGeneric)
                {
                    string loca = ((ILocaProviderGeneric)components[i]).GetLoca(param);
                    if (loca != null)
                    {
                        return loca;
                    }
                }
            }
            return null;
        }
    }
}

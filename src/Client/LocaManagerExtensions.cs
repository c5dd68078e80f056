using static Seltalia.Shared.Loca;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
    /// <summary>
    /// Each overload copies only the entry id and attaches a parameter source; the translation is
    /// resolved later from that provider.
    /// </summary>
    public static class LocaManagerExtensions
    {
        /// <summary>
        /// Returns the translation for the given loca, which is resolved from the given provider
        /// </summary>
        public static LocaManager.Translation Get<T>(this EntryP<T> loca, ILocaProviderGeneric provider) where T : struct, System.IConvertible
        {
            // The provider is stored as given, so its parameter values are read when the
            // translation is resolved, not when it is built.
            return new LocaManager.Translation
            {
                id = loca.id,
                provider = provider
            };
        }

        /// <summary>
        /// Returns the translation for the given loca with the provider parameters of all ILocaProvider interfaces provided by the GameObject
        /// </summary>
        public static LocaManager.Translation Get<T>(this EntryP<T> loca, UnityEngine.GameObject provider) where T : struct, System.IConvertible
        {
            // A new GameObjectLocaProvider wraps the object on every call.
            return new LocaManager.Translation
            {
                id = loca.id,
                provider = new GameObjectLocaProvider(provider),
            };
        }

        /// <summary>
        /// Returns the translation for the given loca with the provider parameters of all ILocaProvider interfaces provided by the Prototype
        /// </summary>
        public static LocaManager.Translation Get<T>(this EntryP<T> loca, Template template) where T : struct, System.IConvertible
        {
            // The template itself serves as the provider.
            return new LocaManager.Translation
            {
                id = loca.id,
                provider = template
            };
        }


        /// <summary>
        /// Return a container class for this Loca, so that it can be serialized within Unity
        /// </summary>
        public static LocaSerializable ToLocaSerializable(this Entry self)
        {
            // No provider is set, so the entry resolves without parameters.
            return new LocaSerializable
            {
                id = self.id
            };
        }


        /// <summary>
        /// Return a container class for this Loca with provider, so that it can be serialized within Unity
        /// </summary>
        public static LocaSerializable ToLocaSerializable<T>(this EntryP<T> self, UnityEngine.Object provider) where T : struct, System.IConvertible
        {
            // Only a UnityEngine.Object can be stored here, since Unity serializes object
            // references but not plain interface fields.
            return new LocaSerializable {
                id = self.id,
                provider = provider
            }; 
        }
    }
}

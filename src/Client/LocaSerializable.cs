using Seltalia.Shared;
using UnityEngine;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
    /// <summary>
    /// 'SerializableTranslation' is slow, especially if we use it in a list of loca tooltips - like we do with the research screen.
    /// It's a bad idea to call RPCTarget with SerializableTranslation for that reason. Use 'Translation' instead.
    /// </summary>
    [System.Serializable]
    public class LocaSerializable : LocaManager.ITranslation
    {
        [SerializeField]
        public string id;

        [SerializeField]
        public Object provider;

        string LocaManager.ITranslation.Id
        {
            get { return id; }
        }

        /// <summary>
        /// GameObjects and Components are checked first, so an object's loca providers are searched
        /// rather than the component alone.
        /// </summary>
        ILocaProviderGeneric LocaManager.ITranslation.Provider
        {
            get
            {
                if (provider is GameObject)
                {
                    return new GameObjectLocaProvider((GameObject)provider);
                }
                else if (provider is Component)
                {
                    return new GameObjectLocaProvider(((Component)provider).gameObject);
                }
                else if (provider is ILocaProviderGeneric)
                {
                    return (ILocaProviderGeneric)provider;
                }
                return null;
            }
        }

        public bool Valid { get { return !string.IsNullOrEmpty(id); } }

        /// <summary>
        /// Be aware that using this deserialization method will result in a deserialization framework
        /// being called - this is slow - especially since this method is called for every effect tooltip
        /// in the research screen. Ideally use raknet RPCTarget to define a SerializableTranslation
        /// paramter but they serialize theire parameter recursively - which is ultra slow.
        /// So, use 'Translation' instead, but this needs a bit more work for serialization.
        /// </summary>
        public static LocaSerializable Parse(string s)
        {
            // Fail is logged first to make slow deserialization paths visible, but the parse still
            // completes.
            LoggingBase<Object>.Fail("This shouldn't be called. If your stack trace smells like deserialization framework, look for any RPCTarget that accepts SerializableTranslation and change this into 'Translation' (which is faster anyway)");
            LocaManager.Translation translation = LocaManager.Translation.Parse(s);
            var locaSerializable = new LocaSerializable();
            locaSerializable.id = translation.id;
            locaSerializable.provider = translation.gameObject;
            return locaSerializable;
        }

        public override string ToString()
        {
            if (provider == null)
            {
                return id;
            }
            GameObject go = null;
            if (provider is GameObject)
            {
                go = (GameObject)provider;
            }
            else if (provider is Component)
            {
                go = ((Component)provider).gameObject;
            }
            if (go == null)
            {
                return id;    
            }
            // The entity id is prefixed, separated by a space, so the text records which object
            // provides the parameters.
            return UtilsClient.GetServerEntityId(go) + " " + id;
        }
    }
}

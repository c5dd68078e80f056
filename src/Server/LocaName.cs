/*
 * Synchronised component that gives an entity its icon sprite name, a localised title and a
 * localised description, plus a hidden exists flag. It also provides an editor-only context action
 * that clones a Horde or Demon icon into an Undead variant.
 */
using System;
using System.IO;
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class LocaName : IComponent, Seltalia.Shared.IValidatableObject
    {
        [SynchAttribute, ConstantAttribute, PersistAttribute, SpriteAttribute]
        public string Icon;

        [SynchAttribute, PersistAttribute, ConstantAttribute, NoAllowNullAttribute]
        public Seltalia.Shared.Loca.EntryP<Seltalia.Shared.Loca.ResearchLevel> Title;

        [SynchAttribute, ConstantAttribute, PersistAttribute, NoAllowNullAttribute]
        public Seltalia.Shared.Loca.Entry Description;

        [SynchAttribute, Hidden, PersistAttribute]
        private bool exists = true;

        public LocaName()
        {
        }

        public Entity Entity { get; private set; }

        /// <summary>
        /// Accepts only ui_hord or ui_demo icons whose sprite loads, proposes an Undead name, and
        /// opens an editor string window whose callback does all the asset work.
        /// </summary>
        [ServerContextMenu]
        static void CopyIconToUndead(IComponentAccess component)
        {
            string icon = component.GetValue<string>("Icon");
            if (string.IsNullOrEmpty(icon)) return;

            if (!icon.StartsWith("ui_hord") && !icon.StartsWith("ui_demo"))
            {
                LoggingBase<IComponent>.Info("Doesn't start with ui_hord nor ui_demo");
                return;
            }

            Sprite sprite = Seltalia.Client.EvilUI.LoadSprite(icon);
            
            if(sprite == null)
            {
                LoggingBase<IComponent>.Info("Sprite " + icon + " not found");
                return;
            }

            // On confirm, the sprite file is copied to its path with every Horde replaced by
            // Undead and renamed to the entered name, keeping the original extension. Icon is then
            // set to that name and the UI atlas is rebuilt.
            Action<string> callback = newName =>
            {
                string oldPath = UnityEditor.AssetDatabase.GetAssetPath(sprite);
                string newPath = oldPath.Replace("Horde", "Undead");
                newPath = Path.GetDirectoryName(newPath) + "/" + newName + Path.GetExtension(newPath);
                UnityEditor.AssetDatabase.CopyAsset(oldPath, newPath);
                
                component.SetValue("Icon", newName);
                // The first refresh imports the copy before CreateUIAtlas runs; the second picks
                // up whatever the atlas step wrote.
                UnityEditor.AssetDatabase.Refresh();

                System.Type.GetType("Seltalia.Client.EvilUIConstantsMenu, Assembly-CSharp-Editor").GetMethod("CreateUIAtlas").Invoke(null, null);
                UnityEditor.AssetDatabase.Refresh();
            };

            // Example: ui_hord_workshop becomes ui_hord_alchemy and then ui_ud_alchemy, because
            // the building renames run before the prefix swap.
            string suggestedName = icon.Replace("workshop", "alchemy")
                                .Replace("armory", "laboratory")
                                .Replace("hospital", "graveyard")
                                .Replace("library", "manatomb")
                                .Replace("brewery", "finalrestingplace")
                                .Replace("ui_hord", "ui_ud")
                                .Replace("ui_demo", "ui_ud");

            // The editor window type is looked up by name in Assembly-CSharp-Editor and its Open
            // method is invoked by reflection.
            System.Type.GetType("Seltalia.Client.EnterStringEditorWindow, Assembly-CSharp-Editor").GetMethod("Open").Invoke(null, new object[] { "New icon name", suggestedName, callback });
        }
    }
}

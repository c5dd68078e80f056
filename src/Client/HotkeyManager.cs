/*
 * Keeps the live table of hotkey id to KeyCode for the client. It rebuilds the table from a
 * default binding file and then a user binding file, so a user line overrides the default for the
 * same id. The table is loaded on enable if it is empty, and again whenever the client config
 * reload event fires; after each reload the OnHotkeyChanged listeners are told. Static helpers
 * parse and write "id=KeyCode" text files. Editor helpers read, rewrite and prune the wasd and rts
 * binding files under Assets/Resources against the serialized keyGroupMapping list.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Client
{
  /// <summary>
  /// Singleton HotKeyManager object that gets all the registred HotKeys.
  /// Doesn't do anything else since HotKeys manage themselves.
  /// </summary>
  [UpdatePriority(100)]
  [ExecuteInEditMode]
  public class HotkeyManager : EvilBehaviour
  {
      [Serializable]
      public class KeyGroupMapping
      {
          public string hotkeyId;
          public HotkeyGroups hotkeyGroup;
          public LocaSerializable menuTitle;
          public bool configurable = true;
      }
      
      /// <summary>
      /// Serialized list of hotkey ids with their group and menu title. RemoveUnusedMappings prunes
      /// configurable entries from it and leaves entries with configurable false in place.
      /// </summary>
      [SerializeField] public KeyGroupMapping[] keyGroupMapping;

      private static HotkeyManager _instance;
      public static HotkeyManager instance
      {
          get
          {
              // Lazy lookup. The first access searches the scene and caches the result. If no
              // manager exists, the field stays null and the search runs again on the next access.
              if (_instance != null) return _instance;

              _instance = FindObjectOfType<HotkeyManager>();
              return _instance;
          }
      }

      /// <summary>
      /// Filled only by ReloadKeyMapping and read by GetHotkeyMapping; it holds the merged result
      /// of the default and user files.
      /// </summary>
      private Dictionary<string, KeyCode> currentKeyMapping = new Dictionary<string, KeyCode>();

      // callback to use on keybinding changed in settings menu
      public static Action OnHotkeyChanged;

      public void ReloadKeyMapping()
      {
          // Clearing first means an id missing from both files no longer resolves. The user file
          // is loaded second, and LoadKeyMapping assigns through the indexer, so its lines replace
          // default ones. For example, default "jump=Space" and user "jump=J" leave jump mapped to
          // J.
          currentKeyMapping.Clear();

          LoadKeyMapping(Utils.GetDefaultKeyBindingPath(), currentKeyMapping);
          LoadKeyMapping(Utils.GetUserKeyBindingPath(), currentKeyMapping);

          // Listeners run only after both files are loaded, so they see the final table.
          if (OnHotkeyChanged != null) OnHotkeyChanged();
      }

      protected override void OnEvilEnable()
      {
          base.OnEvilEnable();

          // Loads only while the table is empty, so re-enabling the component keeps the current
          // table instead of rereading the files.
          if (currentKeyMapping.Count == 0) ReloadKeyMapping();

          // Subscribed here and removed in OnEvilDisable, so a disabled manager stops reloading on
          // config changes.
          Config.OnAfterConfigReloadClient += this.ReloadKeyMapping;
      }

      protected override void OnEvilDisable()
      {
          base.OnEvilDisable();
      
          Config.OnAfterConfigReloadClient -= this.ReloadKeyMapping;
      }

      [ContextMenu("Remove unused mappings")]
      void RemoveUnusedMappings()
      {
          // Remove keys that are not in use anymore from key mappings
          // This will happen if actions get merged. The mappings
          // will still be in the binding files but not used.

          TemplateManager.ForceLoadAllTemplates(); 

          // All templates are loaded just before this, so Template.All covers every possible user
          // of a hotkey id.
          List<KeyGroupMapping> list = keyGroupMapping.ToList();

          // Walks backwards so that RemoveAt(i) does not shift the entries still to be visited.
          for (int i = list.Count - 1; i >= 0; i -= 1) {
              if (!list[i].configurable) continue;

              bool IsHotkeyUsed(Template t)
              {
                  // A template counts as using the entry when it has an RMenuHotkey whose HotkeyId
                  // value equals the entry's id.
                  return t.Has<RMenuHotkey>() && t.Cmp<RMenuHotkey>().GetValue<string>("HotkeyId") == list[i].hotkeyId;
              }

              if (Template.All.Values.Any(IsHotkeyUsed)) continue;

              Debug.Log("Remove " + list[i].hotkeyId);

              list.RemoveAt(i);
          }

          // The array and both files are touched only when at least one entry was removed.
          if (list.Count != keyGroupMapping.Length) {
              keyGroupMapping = list.ToArray();

              this.SetEvilDirty();

              HashSet<string> usedKeys = new HashSet<string>(list.Select(l => l.hotkeyId));

              foreach (string which in new[] {"wasd", "rts"}) {
                  var fn = "Assets/Resources/keybindings-" + which + ".txt";
                  var lines = File.ReadAllLines(fn);

                  bool ProperHotkeyId(string l)
                  {
                      // Keeps a binding line only when the text before its first '=' is an id
                      // still present in keyGroupMapping.
                      return usedKeys.Contains(l.Substring(0, l.IndexOf('=')));
                  }

                  var newLines = lines.Where(ProperHotkeyId).ToArray();
                  // The file is rewritten only when some line was dropped.
                  if (newLines.Length != lines.Length) {
                      File.WriteAllLines(fn, newLines);
                  }
              }
          }
      }

      public static void LoadKeyMapping(string filePath, Dictionary<string, KeyCode> mapping)
      {
          try
          {
              string[] keys = null;
              // A real file on disk wins. Otherwise the path without its extension is tried as a
              // Resources text asset, so "Config/keys.txt" is loaded as "Config/keys".
              if (File.Exists(filePath))
              {
                  keys = File.ReadAllLines(filePath);
              }
              else
              {
                  var dir = Path.GetDirectoryName(filePath);
                  var path = !string.IsNullOrEmpty(dir) ? dir.Replace('\\', '/') + "/" + Path.GetFileNameWithoutExtension(filePath) : Path.GetFileNameWithoutExtension(filePath);
                  var ta = (TextAsset)Resources.Load(path, typeof(TextAsset));
                  if (ta)
                      keys = ta.text.Split('\n');
              }
              if (keys == null) return;

              for (var k = 0; k < keys.Length; k++)
              {
                  var line = keys[k];
                  if (string.IsNullOrEmpty(line))
                      continue;

                  // Splits at the last '=', so an id may itself contain '='. For example,
                  // "a=b=Space" gives id "a=b" and key "Space". Lines without '=' or with a key
                  // that fails to parse are skipped, and a repeated id keeps its last value.
                  var j = line.LastIndexOf('=');
                  if (j == -1)
                      continue;

                  string command = line.Substring(0, j);
                  string key = line.Substring(j + 1);

                  KeyCode keyCode;
                  if (!Enum<KeyCode>.TryParse(key, out keyCode))
                      continue;
                  mapping[command] = keyCode;
              }
          }
          catch (Exception ex)
          {
              // An exception stops the loading, and entries already added to mapping stay there.
              Error(ex);
          }
      }

      public static void SaveKeyMapping(string filePath, Dictionary<string, KeyCode> mapping)
      {
          // Sorted by id so the file order is stable. Each value is written by its KeyCode name,
          // which is the "id=Key" form that LoadKeyMapping parses back.
          var keys = mapping.OrderBy(kv => kv.Key).Select(kv => kv.Key + "=" + kv.Value).ToArray();
          File.WriteAllLines(filePath, keys);
      }


      public KeyCode Editor_GetKeyMapping(bool wasd, string hotkeyId)
      {
          // Reads the shipped file directly from disk, not the merged table. Matching the prefix
          // "id=" keeps "jump" from hitting a line for "jumpHigh". Returns None when the file or
          // the line is missing.
          var path = "Assets/Resources/keybindings-" + (wasd ? "wasd" : "rts") + ".txt";
          if (!File.Exists(path))
              return KeyCode.None;

          var keys = File.ReadAllLines(path);
          for (var i = 0; i < keys.Length; i ++) 
          {
              if (!keys[i].StartsWith(hotkeyId + "="))
                  continue;

              return Enum<KeyCode>.Parse(keys[i].Substring(hotkeyId.Length + 1));
          }

          return KeyCode.None;
      }



      public void Editor_SetKeyMapping(bool wasd, string hotkeyId, KeyCode code)
      {
          var path = "Assets/Resources/keybindings-" + (wasd ? "wasd" : "rts") + ".txt";
          if (!File.Exists(path))
              return;

          var keys = File.ReadAllLines(path);
          for (var i = 0; i < keys.Length; i++) 
          {
              if (!keys[i].StartsWith(hotkeyId + "="))
                  continue;

              // Every line for this id is replaced. If no line matches, nothing is added, but the
              // file is still rewritten unchanged.
              keys[i] = hotkeyId + "=" + code;
          }

          File.WriteAllLines(path, keys);
      }

      /// <summary>
      /// Looks up the key mapped to a hotkey id
      /// </summary>
      /// <param name="hotkeyId">The hotkey id to search for</param>
      /// <returns>The key associated with the hotkey id or KeyCode.None</returns>
      public KeyCode GetHotkeyMapping(string hotkeyId)
      {
          // A null or empty id and an id with no entry both give KeyCode.None, so callers cannot
          // tell an unbound id from one bound to None.
          if (currentKeyMapping == null || string.IsNullOrEmpty(hotkeyId))
              return KeyCode.None;

          KeyCode keyCode;
          if (!currentKeyMapping.TryGetValue(hotkeyId, out keyCode))
              return KeyCode.None;
          
          return keyCode;
      }
  }
}

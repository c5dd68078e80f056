/*
 * Exposes the SpawnLoopDespawnSage state machine as C# events and a show flag. Each event keeps
 * one combined delegate per state and direction under "Default" and hands it to the base
 * controller whenever a handler is added or removed. The show property reads and writes a float
 * variable that is looked up in DoAwake, so it works only after DoAwake has run. Reset picks the
 * library asset by name, and the game controller subclass adds nothing beyond a component menu
 * entry.
 */
using UnityEngine;

namespace Seltalia.Client
{
public abstract class SpawnLoopDespawnSage_BaseController : SeltaliaSageController
{
    /// <summary>
    /// Float variable backing show; it is looked up by name in DoAwake and is null before that.
    /// </summary>
    private SageInternal.SageFloatVariable boolVar_show;
    /// <summary>
    /// Combined handlers for entering and leaving the four states. Once every handler is removed,
    /// the field becomes null, and null is what gets registered.
    /// </summary>
    private SageStateEnteredDelegate callback_despawn_Enter;
    private SageStateExitedDelegate callback_despawn_Exit;
    private SageStateEnteredDelegate callback_hide_Enter;
    private SageStateExitedDelegate callback_hide_Exit;
    private SageStateEnteredDelegate callback_show_Enter;
    private SageStateExitedDelegate callback_show_Exit;
    private SageStateEnteredDelegate callback_spawn_Enter;
    private SageStateExitedDelegate callback_spawn_Exit;
	
    public event SageStateEnteredDelegate despawn_Enter
    {
        add
        {
            // Registers the combined delegate with the state machine on every add.
            if (callback_despawn_Enter == null)
            {
                callback_despawn_Enter += value;
                SetStateEnteredDelegate("Default", "despawn", callback_despawn_Enter);
            }
            else
            {
                callback_despawn_Enter += value;
                SetStateEnteredDelegate("Default", "despawn", callback_despawn_Enter);
            }
        }
        // Removing handlers registers the remaining delegate with the state machine.
        remove { callback_despawn_Enter -= value; SetStateEnteredDelegate("Default", "despawn", callback_despawn_Enter); }
    }
    /// <summary>
    /// Exit handlers for despawn follow the same combine-and-register pattern through
    /// SetStateExitedDelegate.
    /// </summary>
    public event SageStateExitedDelegate despawn_Exit
    {
        add
        {
            if (callback_despawn_Exit == null)
            {
                callback_despawn_Exit += value;
                SetStateExitedDelegate("Default", "despawn", callback_despawn_Exit);
            }
            else
            {
                callback_despawn_Exit += value;
                SetStateExitedDelegate("Default", "despawn", callback_despawn_Exit);
            }
        }
        remove { callback_despawn_Exit -= value; SetStateExitedDelegate("Default", "despawn", callback_despawn_Exit); }
    }

    /// <summary>
    /// Hide, show and spawn repeat the pattern, each passing its own state name.
    /// </summary>
    public event SageStateEnteredDelegate hide_Enter
    {
        add
        {
            if (callback_hide_Enter == null)
            {
                callback_hide_Enter += value;
                SetStateEnteredDelegate("Default", "hide", callback_hide_Enter);
            }
            else
            {
                callback_hide_Enter += value;
                SetStateEnteredDelegate("Default", "hide", callback_hide_Enter);
            }
        }
        remove { callback_hide_Enter -= value; SetStateEnteredDelegate("Default", "hide", callback_hide_Enter); }
    }
    public event SageStateExitedDelegate hide_Exit
    {
        add
        {
            if (callback_hide_Exit == null)
            {
                callback_hide_Exit += value;
                SetStateExitedDelegate("Default", "hide", callback_hide_Exit);
            }
            else
            {
                callback_hide_Exit += value;
                SetStateExitedDelegate("Default", "hide", callback_hide_Exit);
            }
        }
        remove { callback_hide_Exit -= value; SetStateExitedDelegate("Default", "hide", callback_hide_Exit); }
    }

    public event SageStateEnteredDelegate show_Enter
    {
        add
        {
            if (callback_show_Enter == null)
            {
                callback_show_Enter += value;
                SetStateEnteredDelegate("Default", "show", callback_show_Enter);
            }
            else
            {
                callback_show_Enter += value;
                SetStateEnteredDelegate("Default", "show", callback_show_Enter);
            }
        }
        remove { callback_show_Enter -= value; SetStateEnteredDelegate("Default", "show", callback_show_Enter); }
    }
    public event SageStateExitedDelegate show_Exit
    {
        add
        {
            if (callback_show_Exit == null)
            {
                callback_show_Exit += value;
                SetStateExitedDelegate("Default", "show", callback_show_Exit);
            }
            else
            {
                callback_show_Exit += value;
                SetStateExitedDelegate("Default", "show", callback_show_Exit);
            }
        }
        remove { callback_show_Exit -= value; SetStateExitedDelegate("Default", "show", callback_show_Exit); }
    }

    public event SageStateEnteredDelegate spawn_Enter
    {
        add
        {
            if (callback_spawn_Enter == null)
            {
                callback_spawn_Enter += value;
                SetStateEnteredDelegate("Default", "spawn", callback_spawn_Enter);
            }
            else
            {
                callback_spawn_Enter += value;
                SetStateEnteredDelegate("Default", "spawn", callback_spawn_Enter);
            }
        }
        remove { callback_spawn_Enter -= value; SetStateEnteredDelegate("Default", "spawn", callback_spawn_Enter); }
    }
    public event SageStateExitedDelegate spawn_Exit
    {
        add
        {
            if (callback_spawn_Exit == null)
            {
                callback_spawn_Exit += value;
                SetStateExitedDelegate("Default", "spawn", callback_spawn_Exit);
            }
            else
            {
                callback_spawn_Exit += value;
                SetStateExitedDelegate("Default", "spawn", callback_spawn_Exit);
            }
        }
        remove { callback_spawn_Exit -= value; SetStateExitedDelegate("Default", "spawn", callback_spawn_Exit); }
    }
    
	public bool show
	{
	    // Any value above 0.01 counts as true, e.g. 0.5 reads true and 0.005 reads false; the
	    // setter writes exactly 1 or 0.
	    get { return this.boolVar_show.Value > 0.01f; }
		set { boolVar_show.Value = value ? 1 : 0; }
	}
    public override void Reset()
    {
        base.Reset();
        // Searches every loaded SageLibraryAsset, not only those in Resources folders, and takes
        // the first whose name matches case-insensitively; with no match, libraryAsset keeps
        // whatever base.Reset left.
        foreach (SageLibraryAsset _library in Resources.FindObjectsOfTypeAll(typeof(SageLibraryAsset)) as SageLibraryAsset[])
        {
            if (_library.name.Equals("SpawnLoopDespawnSage", System.StringComparison.OrdinalIgnoreCase))
            {
                libraryAsset = _library;
                break;
            }
        }
    }


    public override void DoAwake()
    {
        base.DoAwake();
        // The as cast leaves boolVar_show null if the variable is missing or is not a float
        // variable.
        boolVar_show = LibraryRuntime.FindVariable("show") as SageInternal.SageFloatVariable;
    }
}


/// <summary>
/// Concrete controller with no additions, registered under the Sage/Game component menu.
/// </summary>
[AddComponentMenu("Sage/Game/SpawnLoopDespawnSage_GameController")]
public class SpawnLoopDespawnSage_GameController : SpawnLoopDespawnSage_BaseController
{

}
}

/*
 * Exposes one Sage library's variables, triggers and state enter/exit notifications to game code
 * as typed C# members, built on SeltaliaSageController. Reset picks the library asset by name,
 * DoAwake then looks up each named variable in LibraryRuntime and caches it in a field, and the
 * properties and Trigger_ methods read and write those cached objects. Each public event keeps its
 * handlers in a private backing event and hands the whole combined delegate to the base class on
 * every add or remove. DoAwake has to run before any property or trigger method is used, because
 * until then the cached fields are null.
 */
using UnityEngine;
using System;

/*
	This is a wrapper for easy access to the Sage Library currently assigned to this object in the 'Library' variable.
*/

namespace Seltalia.Client
{
abstract public class EvilHandSage_BaseController : SeltaliaSageController
{
	/// <summary>
	/// Boolean library flag held in a float variable; the clicking property converts it to and from
	/// true and false.
	/// </summary>
	SageInternal.SageFloatVariable boolVar_clicking;
	/// <summary>
	/// Plain float that picking_variation passes through unchanged.
	/// </summary>
	SageInternal.SageFloatVariable floatVar_picking_variation;
	/// <summary>
	/// Enum-valued library variables stored as integers; EvilHandState and slap_type cast them to
	/// and from the C# enum types.
	/// </summary>
	SageInternal.SageEnumVariable enumVar_EvilHandState;
	SageInternal.SageEnumVariable enumVar_slap_type;
	/// <summary>
	/// One-shot trigger variables that are only fired, through the Trigger_ methods, and never read
	/// back in this class.
	/// </summary>
	SageInternal.SageTriggerVariable triggerVar_idle_animation;
	SageInternal.SageTriggerVariable triggerVar_Slap;
	SageInternal.SageTriggerVariable triggerVar_stop_idle_animation;

	/// <summary>
	/// Notifies subscribers when the 'Cast' state of the 'Default' group is entered. The two
	/// strings are the only link between this event and the state, so they must match the names in
	/// the library asset exactly.
	/// </summary>
	public event SageStateEnteredDelegate Cast_Enter
	{
		// Re-registering after the += hands the library the full multicast delegate, so every
		// subscriber stays attached and not just the newest one.
		add { callback_Cast_Enter += value; SetStateEnteredDelegate("Default", "Cast", callback_Cast_Enter); }
		// Removing re-registers the remaining delegate, so the library drops the removed handler.
		remove { callback_Cast_Enter -= value; SetStateEnteredDelegate("Default", "Cast", callback_Cast_Enter); }
	}
	/// <summary>
	/// Private backing field that holds the combined handlers. It is null while nobody is
	/// subscribed, and that null is what gets passed on after the last handler is removed.
	/// </summary>
	event SageStateEnteredDelegate callback_Cast_Enter;

	/// <summary>
	/// Exit counterpart of Cast_Enter, registered through SetStateExitedDelegate with the same
	/// group and state names. The same add and remove pattern repeats for each state below.
	/// </summary>
	public event SageStateExitedDelegate Cast_Exit
	{
		add { callback_Cast_Exit += value; SetStateExitedDelegate("Default", "Cast", callback_Cast_Exit); }
		remove { callback_Cast_Exit -= value; SetStateExitedDelegate("Default", "Cast", callback_Cast_Exit); }
	}
	event SageStateExitedDelegate callback_Cast_Exit;

	public event SageStateEnteredDelegate EvilHandIsNear_Enter
	{
		add { callback_EvilHandIsNear_Enter += value; SetStateEnteredDelegate("Default", "EvilHandIsNear", callback_EvilHandIsNear_Enter); }
		remove { callback_EvilHandIsNear_Enter -= value; SetStateEnteredDelegate("Default", "EvilHandIsNear", callback_EvilHandIsNear_Enter); }
	}
	event SageStateEnteredDelegate callback_EvilHandIsNear_Enter;

	public event SageStateExitedDelegate EvilHandIsNear_Exit
	{
		add { callback_EvilHandIsNear_Exit += value; SetStateExitedDelegate("Default", "EvilHandIsNear", callback_EvilHandIsNear_Exit); }
		remove { callback_EvilHandIsNear_Exit -= value; SetStateExitedDelegate("Default", "EvilHandIsNear", callback_EvilHandIsNear_Exit); }
	}
	event SageStateExitedDelegate callback_EvilHandIsNear_Exit;

	public event SageStateEnteredDelegate GUI_Enter
	{
		add { callback_GUI_Enter += value; SetStateEnteredDelegate("Default", "GUI", callback_GUI_Enter); }
		remove { callback_GUI_Enter -= value; SetStateEnteredDelegate("Default", "GUI", callback_GUI_Enter); }
	}
	event SageStateEnteredDelegate callback_GUI_Enter;

	public event SageStateExitedDelegate GUI_Exit
	{
		add { callback_GUI_Exit += value; SetStateExitedDelegate("Default", "GUI", callback_GUI_Exit); }
		remove { callback_GUI_Exit -= value; SetStateExitedDelegate("Default", "GUI", callback_GUI_Exit); }
	}
	event SageStateExitedDelegate callback_GUI_Exit;

	/// <summary>
	/// State names are passed exactly as written, including case and underscores, so
	/// 'hand_slap_left_to_right' must be spelled the same way in the library.
	/// </summary>
	public event SageStateEnteredDelegate hand_slap_left_to_right_Enter
	{
		add { callback_hand_slap_left_to_right_Enter += value; SetStateEnteredDelegate("Default", "hand_slap_left_to_right", callback_hand_slap_left_to_right_Enter); }
		remove { callback_hand_slap_left_to_right_Enter -= value; SetStateEnteredDelegate("Default", "hand_slap_left_to_right", callback_hand_slap_left_to_right_Enter); }
	}
	event SageStateEnteredDelegate callback_hand_slap_left_to_right_Enter;

	public event SageStateExitedDelegate hand_slap_left_to_right_Exit
	{
		add { callback_hand_slap_left_to_right_Exit += value; SetStateExitedDelegate("Default", "hand_slap_left_to_right", callback_hand_slap_left_to_right_Exit); }
		remove { callback_hand_slap_left_to_right_Exit -= value; SetStateExitedDelegate("Default", "hand_slap_left_to_right", callback_hand_slap_left_to_right_Exit); }
	}
	event SageStateExitedDelegate callback_hand_slap_left_to_right_Exit;

	/// <summary>
	/// Subscribing to idle_Enter does not subscribe to idle_Exit, because each member of a pair has
	/// its own backing delegate and its own registration call.
	/// </summary>
	public event SageStateEnteredDelegate idle_Enter
	{
		add { callback_idle_Enter += value; SetStateEnteredDelegate("Default", "idle", callback_idle_Enter); }
		remove { callback_idle_Enter -= value; SetStateEnteredDelegate("Default", "idle", callback_idle_Enter); }
	}
	event SageStateEnteredDelegate callback_idle_Enter;

	public event SageStateExitedDelegate idle_Exit
	{
		add { callback_idle_Exit += value; SetStateExitedDelegate("Default", "idle", callback_idle_Exit); }
		remove { callback_idle_Exit -= value; SetStateExitedDelegate("Default", "idle", callback_idle_Exit); }
	}
	event SageStateExitedDelegate callback_idle_Exit;

	public event SageStateEnteredDelegate idle_to_right_Enter
	{
		add { callback_idle_to_right_Enter += value; SetStateEnteredDelegate("Default", "idle_to_right", callback_idle_to_right_Enter); }
		remove { callback_idle_to_right_Enter -= value; SetStateEnteredDelegate("Default", "idle_to_right", callback_idle_to_right_Enter); }
	}
	event SageStateEnteredDelegate callback_idle_to_right_Enter;

	public event SageStateExitedDelegate idle_to_right_Exit
	{
		add { callback_idle_to_right_Exit += value; SetStateExitedDelegate("Default", "idle_to_right", callback_idle_to_right_Exit); }
		remove { callback_idle_to_right_Exit -= value; SetStateExitedDelegate("Default", "idle_to_right", callback_idle_to_right_Exit); }
	}
	event SageStateExitedDelegate callback_idle_to_right_Exit;

	public event SageStateEnteredDelegate left_to_idle_Enter
	{
		add { callback_left_to_idle_Enter += value; SetStateEnteredDelegate("Default", "left_to_idle", callback_left_to_idle_Enter); }
		remove { callback_left_to_idle_Enter -= value; SetStateEnteredDelegate("Default", "left_to_idle", callback_left_to_idle_Enter); }
	}
	event SageStateEnteredDelegate callback_left_to_idle_Enter;

	public event SageStateExitedDelegate left_to_idle_Exit
	{
		add { callback_left_to_idle_Exit += value; SetStateExitedDelegate("Default", "left_to_idle", callback_left_to_idle_Exit); }
		remove { callback_left_to_idle_Exit -= value; SetStateExitedDelegate("Default", "left_to_idle", callback_left_to_idle_Exit); }
	}
	event SageStateExitedDelegate callback_left_to_idle_Exit;

	public event SageStateEnteredDelegate Pick_Enter
	{
		add { callback_Pick_Enter += value; SetStateEnteredDelegate("Default", "Pick", callback_Pick_Enter); }
		remove { callback_Pick_Enter -= value; SetStateEnteredDelegate("Default", "Pick", callback_Pick_Enter); }
	}
	event SageStateEnteredDelegate callback_Pick_Enter;

	public event SageStateExitedDelegate Pick_Exit
	{
		add { callback_Pick_Exit += value; SetStateExitedDelegate("Default", "Pick", callback_Pick_Exit); }
		remove { callback_Pick_Exit -= value; SetStateExitedDelegate("Default", "Pick", callback_Pick_Exit); }
	}
	event SageStateExitedDelegate callback_Pick_Exit;

	public event SageStateEnteredDelegate Point_Enter
	{
		add { callback_Point_Enter += value; SetStateEnteredDelegate("Default", "Point", callback_Point_Enter); }
		remove { callback_Point_Enter -= value; SetStateEnteredDelegate("Default", "Point", callback_Point_Enter); }
	}
	event SageStateEnteredDelegate callback_Point_Enter;

	public event SageStateExitedDelegate Point_Exit
	{
		add { callback_Point_Exit += value; SetStateExitedDelegate("Default", "Point", callback_Point_Exit); }
		remove { callback_Point_Exit -= value; SetStateExitedDelegate("Default", "Point", callback_Point_Exit); }
	}
	event SageStateExitedDelegate callback_Point_Exit;

	public event SageStateEnteredDelegate right_to_idle_Enter
	{
		add { callback_right_to_idle_Enter += value; SetStateEnteredDelegate("Default", "right_to_idle", callback_right_to_idle_Enter); }
		remove { callback_right_to_idle_Enter -= value; SetStateEnteredDelegate("Default", "right_to_idle", callback_right_to_idle_Enter); }
	}
	event SageStateEnteredDelegate callback_right_to_idle_Enter;

	public event SageStateExitedDelegate right_to_idle_Exit
	{
		add { callback_right_to_idle_Exit += value; SetStateExitedDelegate("Default", "right_to_idle", callback_right_to_idle_Exit); }
		remove { callback_right_to_idle_Exit -= value; SetStateExitedDelegate("Default", "right_to_idle", callback_right_to_idle_Exit); }
	}
	event SageStateExitedDelegate callback_right_to_idle_Exit;

	public event SageStateEnteredDelegate right_to_left_Enter
	{
		add { callback_right_to_left_Enter += value; SetStateEnteredDelegate("Default", "right_to_left", callback_right_to_left_Enter); }
		remove { callback_right_to_left_Enter -= value; SetStateEnteredDelegate("Default", "right_to_left", callback_right_to_left_Enter); }
	}
	event SageStateEnteredDelegate callback_right_to_left_Enter;

	public event SageStateExitedDelegate right_to_left_Exit
	{
		add { callback_right_to_left_Exit += value; SetStateExitedDelegate("Default", "right_to_left", callback_right_to_left_Exit); }
		remove { callback_right_to_left_Exit -= value; SetStateExitedDelegate("Default", "right_to_left", callback_right_to_left_Exit); }
	}
	event SageStateExitedDelegate callback_right_to_left_Exit;

	public event SageStateEnteredDelegate RoomPaint_Enter
	{
		add { callback_RoomPaint_Enter += value; SetStateEnteredDelegate("Default", "RoomPaint", callback_RoomPaint_Enter); }
		remove { callback_RoomPaint_Enter -= value; SetStateEnteredDelegate("Default", "RoomPaint", callback_RoomPaint_Enter); }
	}
	event SageStateEnteredDelegate callback_RoomPaint_Enter;

	public event SageStateExitedDelegate RoomPaint_Exit
	{
		add { callback_RoomPaint_Exit += value; SetStateExitedDelegate("Default", "RoomPaint", callback_RoomPaint_Exit); }
		remove { callback_RoomPaint_Exit -= value; SetStateExitedDelegate("Default", "RoomPaint", callback_RoomPaint_Exit); }
	}
	event SageStateExitedDelegate callback_RoomPaint_Exit;

	public event SageStateEnteredDelegate Shove_Enter
	{
		add { callback_Shove_Enter += value; SetStateEnteredDelegate("Default", "Shove", callback_Shove_Enter); }
		remove { callback_Shove_Enter -= value; SetStateEnteredDelegate("Default", "Shove", callback_Shove_Enter); }
	}
	event SageStateEnteredDelegate callback_Shove_Enter;

	public event SageStateExitedDelegate Shove_Exit
	{
		add { callback_Shove_Exit += value; SetStateExitedDelegate("Default", "Shove", callback_Shove_Exit); }
		remove { callback_Shove_Exit -= value; SetStateExitedDelegate("Default", "Shove", callback_Shove_Exit); }
	}
	event SageStateExitedDelegate callback_Shove_Exit;

	/// <summary>
	/// Reads true only when the stored float exceeds 0.01, so 0.005 reads false and 0.5 reads true.
	/// Writing always stores exactly 1 or 0.
	/// </summary>
	public bool clicking
	{
		get { return boolVar_clicking.Value > 0.01f; }
		set { boolVar_clicking.Value = (value) ? 1f : 0f; }
	}
	/// <summary>
	/// Direct pass-through; no clamping or range check is applied on either side.
	/// </summary>
	public float picking_variation
	{
		get { return floatVar_picking_variation.Value; }
		set { floatVar_picking_variation.Value = value; }
	}
	/// <summary>
	/// Casts between EvilHandMainState and the library's integer, so the C# enum's numeric values
	/// must line up with the library enum. An integer with no named value still casts back without
	/// error.
	/// </summary>
	public EvilHandMainState EvilHandState
	{
		get { return (EvilHandMainState) enumVar_EvilHandState.Value; }
		set { enumVar_EvilHandState.Value = (int) value; }
	}
	/// <summary>
	/// Same integer round trip as EvilHandState, but for EvilHandSlap values.
	/// </summary>
	public EvilHandSlap slap_type
	{
		get { return (EvilHandSlap) enumVar_slap_type.Value; }
		set { enumVar_slap_type.Value = (int) value; }
	}

	/// <summary>
	/// Calls Set on the cached trigger. This throws NullReferenceException if DoAwake has not run
	/// yet or the lookup did not yield a trigger variable.
	/// </summary>
	public void Trigger_idle_animation()
	{
		triggerVar_idle_animation.Set();
	}

	public void Trigger_Slap()
	{
		triggerVar_Slap.Set();
	}

	public void Trigger_stop_idle_animation()
	{
		triggerVar_stop_idle_animation.Set();
	}

	/// <summary>
	/// Calls base.Reset first, then assigns libraryAsset the loaded SageLibraryAsset whose name
	/// matches 'EvilHandSage'.
	/// </summary>
	public override void Reset()
	{
		base.Reset();
		// FindObjectsOfTypeAll also returns loaded assets that are not part of the current scene,
		// so the library can be found even if nothing in the scene references it yet.
		SageLibraryAsset[] sageObjects = (SageLibraryAsset[]) Resources.FindObjectsOfTypeAll(typeof(SageLibraryAsset));
		for (var i = 0; i < sageObjects.Length; i++)
		{
			// With OrdinalIgnoreCase, 'evilhandsage' also matches. The break keeps the first hit
			// if several assets share the name, and with no match libraryAsset keeps whatever
			// value it had.
			if (sageObjects[i].name.Equals("EvilHandSage", System.StringComparison.OrdinalIgnoreCase))
			{
				libraryAsset = sageObjects[i];
				break;
			}
		}
	}

	/// <summary>
	/// base.DoAwake runs before any LibraryRuntime lookup in this method.
	/// </summary>
	public override void DoAwake()
	{
		base.DoAwake();
		// Each lookup uses the exact variable name and narrows the result with as. A result of
		// another type therefore leaves the field null instead of throwing here, and the failure
		// only shows up on the first use of the property or trigger.
		boolVar_clicking = LibraryRuntime.FindVariable("clicking") as SageInternal.SageFloatVariable;
		floatVar_picking_variation = LibraryRuntime.FindVariable("picking_variation") as SageInternal.SageFloatVariable;
		enumVar_EvilHandState = LibraryRuntime.FindVariable("EvilHandState") as SageInternal.SageEnumVariable;
		enumVar_slap_type = LibraryRuntime.FindVariable("slap_type") as SageInternal.SageEnumVariable;
		triggerVar_idle_animation = LibraryRuntime.FindVariable("idle_animation") as SageInternal.SageTriggerVariable;
		triggerVar_Slap = LibraryRuntime.FindVariable("Slap") as SageInternal.SageTriggerVariable;
		triggerVar_stop_idle_animation = LibraryRuntime.FindVariable("stop_idle_animation") as SageInternal.SageTriggerVariable;
	}
}
}

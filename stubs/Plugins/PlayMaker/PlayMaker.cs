// Stand-in for PlayMaker (HutongGames.PlayMaker and its global PlayMakerFSM, PlayMakerGlobals): actions, variables and
// attributes keep their values; no state machine runs and events go nowhere.
namespace HutongGames.PlayMaker
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	public enum ActionCategory
	{
		Animation,
		Audio,
		Character
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActionCategoryAttribute : Attribute
	{
		public readonly ActionCategory Category;

		public ActionCategoryAttribute(ActionCategory category)
		{
			Category = category;
		}
	}

	[AttributeUsage(AttributeTargets.All)]
	public sealed class TooltipAttribute : Attribute
	{
		public readonly string Text;

		public TooltipAttribute(string text)
		{
			Text = text;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RequiredFieldAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class CheckForComponentAttribute : Attribute
	{
		public readonly Type Type0;

		public CheckForComponentAttribute(Type type0)
		{
			Type0 = type0;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HasFloatSliderAttribute : Attribute
	{
		public readonly float MinValue;
		public readonly float MaxValue;

		public HasFloatSliderAttribute(float minValue, float maxValue)
		{
			MinValue = minValue;
			MaxValue = maxValue;
		}
	}

	/// <summary>
	/// A value that may be bound to a named variable. With UseVariable set and no name it is "None".
	/// </summary>
	public abstract class NamedVariable
	{
		public string Name;
		public bool UseVariable;

		public bool UsesVariable
		{
			get { return UseVariable && !string.IsNullOrEmpty(Name); }
		}

		public bool IsNone
		{
			get { return UseVariable && string.IsNullOrEmpty(Name); }
		}
	}

	public class FsmBool : NamedVariable
	{
		public bool Value;

		public static implicit operator FsmBool(bool value)
		{
			return new FsmBool { Value = value };
		}
	}

	public class FsmFloat : NamedVariable
	{
		public float Value;

		public static implicit operator FsmFloat(float value)
		{
			return new FsmFloat { Value = value };
		}
	}

	public class FsmInt : NamedVariable
	{
		public int Value;
	}

	public class FsmString : NamedVariable
	{
		public string Value = string.Empty;
	}

	/// <summary>
	/// Stands for the state machine's own GameObject.
	/// </summary>
	public class FsmOwnerDefault
	{
	}

	public class FsmVariables
	{
		public List<FsmString> StringVariables = new List<FsmString>();
		public List<FsmInt> IntVariables = new List<FsmInt>();

		public FsmString FindFsmString(string name)
		{
			return StringVariables.Find(v => v.Name == name);
		}

		public FsmInt FindFsmInt(string name)
		{
			return IntVariables.Find(v => v.Name == name);
		}
	}

	public class Fsm
	{
		public GameObject GameObject;

		/// <summary>
		/// Any non-null owner setting gives the state machine's own GameObject here; PlayMaker can
		/// also give a GameObject that the setting names.
		/// </summary>
		public GameObject GetOwnerDefaultTarget(FsmOwnerDefault ownerDefault)
		{
			return ownerDefault == null ? null : GameObject;
		}
	}

	public abstract class FsmStateAction
	{
		public Fsm Fsm = new Fsm();
		public bool Finished;
		public string LastError;

		public GameObject Owner
		{
			get { return Fsm.GameObject; }
		}

		public virtual void Reset()
		{
		}

		public virtual void OnEnter()
		{
		}

		public virtual void OnUpdate()
		{
		}

		public void Finish()
		{
			Finished = true;
		}

		/// <summary>
		/// Only keeps the text in LastError; PlayMaker also logs the error.
		/// </summary>
		public void LogError(string text)
		{
			LastError = text;
		}
	}
}

public class PlayMakerFSM : UnityEngine.MonoBehaviour
{
	public HutongGames.PlayMaker.FsmVariables FsmVariables = new HutongGames.PlayMaker.FsmVariables();

	/// <summary>
	/// Empty here, so the event reaches no state, whereas PlayMaker sends it to the state machine.
	/// </summary>
	public void SendEvent(string eventName)
	{
	}
}

public class PlayMakerGlobals : UnityEngine.ScriptableObject
{
	public static void ResetInstance()
	{
	}
}

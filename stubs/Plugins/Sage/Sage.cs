// Stand-in for the Sage animation state-machine runtime (an outside library). It plays no animation:
// it keeps the values of the library's variables and the current state of each state graph, and
// ForceState calls the registered exited delegate of the state left and the entered delegate of the
// state entered, so the game's state callbacks run.
using System;
using System.Collections.Generic;
using UnityEngine;
using SageInternal;

public delegate void SageStateEnteredDelegate();
public delegate void SageStateExitedDelegate();

/// <summary>The library asset: the names of its variables and of its state graphs with their states.</summary>
public class SageLibraryAsset : ScriptableObject
{
	public SageLibraryConfig Config = new SageLibraryConfig();
}

/// <summary>Component that drives one library runtime for one object.</summary>
public class SageController : MonoBehaviour
{
	public SageLibraryAsset libraryAsset;
	public SageRetargetInfo retarget;
	public bool manualAwake;
	public Animation animationTarget;

	public SageBaseLibrary LibraryRuntime { get; private set; }

	public virtual void Reset()
	{
	}

	public void Awake()
	{
		if (!manualAwake)
			DoAwake();
	}

	public virtual void DoAwake()
	{
		if (LibraryRuntime == null && libraryAsset != null)
			LibraryRuntime = SageFactory.CreateLibrary(libraryAsset.name, libraryAsset.Config, retarget, true);
	}

	protected virtual void OnDestroy()
	{
	}

	public void SetStateEnteredDelegate(string graphName, string stateName, SageStateEnteredDelegate callback)
	{
		var graph = LibraryRuntime == null ? null : LibraryRuntime.FindStateGraph(graphName);
		if (graph != null)
			graph.GetState(stateName).Entered = callback;
	}

	public void SetStateExitedDelegate(string graphName, string stateName, SageStateExitedDelegate callback)
	{
		var graph = LibraryRuntime == null ? null : LibraryRuntime.FindStateGraph(graphName);
		if (graph != null)
			graph.GetState(stateName).Exited = callback;
	}

	/// <summary>The next state change happens without blending; the stand-in never blends.</summary>
	public void IgnoreTransitionTimesForOneFrame()
	{
	}

	public void ForceState(string graphName, string stateName, float blendTime = 0f)
	{
		var graph = LibraryRuntime == null ? null : LibraryRuntime.FindStateGraph(graphName);
		if (graph != null)
			graph.ForceState(stateName);
	}
}

/// <summary>Scene component that advances all libraries each frame; the stand-in has nothing to advance.</summary>
public class SageUpdater : MonoBehaviour
{
}

namespace SageInternal
{
	[AttributeUsage(AttributeTargets.Enum)]
	public class SageEnumAttribute : Attribute
	{
		public readonly string Path;
		public SageEnumAttribute() { }
		public SageEnumAttribute(string path) { Path = path; }
	}

	public enum SageVariableType { Float, Trigger, Enum }

	[Serializable]
	public class SageVariableConfig
	{
		public string name;
		public SageVariableType type;
	}

	[Serializable]
	public class SageStateGraphConfig
	{
		public string name;
		public string[] states;
	}

	[Serializable]
	public class SageLibraryConfig
	{
		public List<SageVariableConfig> variables = new List<SageVariableConfig>();
		public List<SageStateGraphConfig> stateGraphs = new List<SageStateGraphConfig>();
	}

	public abstract class SageVariable
	{
		public string Name { get; private set; }
		protected SageVariable(string name) { Name = name; }
	}

	public class SageFloatVariable : SageVariable
	{
		public SageFloatVariable(string name) : base(name) { }
		public float Value { get; set; }
	}

	public class SageEnumVariable : SageVariable
	{
		public SageEnumVariable(string name) : base(name) { }
		public int Value { get; set; }
	}

	public class SageTriggerVariable : SageVariable
	{
		public SageTriggerVariable(string name) : base(name) { }
		/// <summary>True from Set until the runtime consumes the trigger.</summary>
		public bool Value { get; set; }
		public void Set() { Value = true; }
	}

	/// <summary>One animation clip of a retarget slot.</summary>
	[Serializable]
	public class SingleClip
	{
		public AnimationClip clip;
		public float speed = 1f;
		public float weight = 1f;
	}

	/// <summary>A state machine asset that can replace a node of a library graph.</summary>
	[Serializable]
	public class ExternalStateMachine
	{
		public SageLibraryAsset library;
		public string graphName;
	}

	/// <summary>Maps the clip ids a library names to the clips of one character.</summary>
	public abstract class SageRetargetInfo : ScriptableObject
	{
		public virtual int RetargetSeed { get { return 0; } }
		public virtual float GetConfigVar(string name, float defaultValue) { return defaultValue; }
		public virtual bool GetLinkedStateMachine(string guid, out ExternalStateMachine link) { link = null; return false; }
		public virtual SingleClip[] GetVariations(string clipName, bool isUsedRepeating) { return new SingleClip[0]; }
		public SingleClip[] GetVariations(string clipName) { return GetVariations(clipName, false); }
	}

	public class SageBaseNodeSlot
	{
		public string Name;
	}

	public class SageAnimationClipNodeSlot : SageBaseNodeSlot
	{
	}

	public class SageAnimListStateCollectionNodeSlot : SageBaseNodeSlot
	{
		public class SageAnimListEntry
		{
			public string m_szAnimName;
		}

		public List<SageAnimListEntry> AnimList = new List<SageAnimListEntry>();
	}

	/// <summary>A state of a state graph, with the delegates the game registered for it.</summary>
	public class SageStateMachineStateNodeSlot : SageBaseNodeSlot
	{
		public SageStateGraph StateGraph;
		public SageStateEnteredDelegate Entered;
		public SageStateExitedDelegate Exited;
	}

	public class SageBaseNode
	{
		public List<SageBaseNodeSlot> Slots = new List<SageBaseNodeSlot>();
	}

	public class SageMixingTransfromConfig
	{
		public string Path;
		public bool Recursive;
		public SageMixingTransfromConfig(string path, bool recursive) { Path = path; Recursive = recursive; }
	}

	public class SageBaseGraph
	{
		public string Name;
		public List<SageBaseNode> Nodes = new List<SageBaseNode>();
		public List<SageMixingTransfromConfig> MixingTransformConfigs = new List<SageMixingTransfromConfig>();
	}

	public class SageBlendGraph : SageBaseGraph
	{
	}

	public class SageStateGraph : SageBaseGraph
	{
		readonly SageBaseNode states = new SageBaseNode();

		public SageStateGraph(string name)
		{
			Name = name;
			Nodes.Add(states);
		}

		public SageBaseNodeSlot CurrentStateSlot { get; private set; }
		public string CurrentStateName { get { return CurrentStateSlot == null ? null : CurrentStateSlot.Name; } }

		/// <summary>The state of this name; a state the library did not list is added.</summary>
		public SageStateMachineStateNodeSlot GetState(string stateName)
		{
			foreach (var slot in states.Slots)
				if (slot.Name == stateName)
					return (SageStateMachineStateNodeSlot)slot;
			var state = new SageStateMachineStateNodeSlot { Name = stateName };
			states.Slots.Add(state);
			return state;
		}

		public void ForceState(string stateName)
		{
			var left = CurrentStateSlot as SageStateMachineStateNodeSlot;
			var entered = GetState(stateName);
			CurrentStateSlot = entered;
			if (left != null && left.Exited != null)
				left.Exited();
			if (entered.Entered != null)
				entered.Entered();
		}
	}

	/// <summary>The runtime of one library: its variables and graphs.</summary>
	public class SageBaseLibrary
	{
		readonly Dictionary<string, SageVariable> variables = new Dictionary<string, SageVariable>();

		public string Name { get; private set; }
		public SageRetargetInfo Retarget { get; private set; }
		public float GlobalSpeed = 1f;
		public List<SageStateGraph> StateGraphs = new List<SageStateGraph>();
		public List<SageBlendGraph> BlendGraphs = new List<SageBlendGraph>();
		public IEnumerable<SageVariable> Variables { get { return variables.Values; } }

		public SageBaseLibrary(string name, SageLibraryConfig config, SageRetargetInfo retarget)
		{
			Name = name;
			Retarget = retarget;
			if (config == null)
				return;
			foreach (var v in config.variables)
			{
				if (v.type == SageVariableType.Float)
				{
					var f = new SageFloatVariable(v.name);
					if (retarget != null)
						f.Value = retarget.GetConfigVar(v.name, 0f);
					variables[v.name] = f;
				}
				else if (v.type == SageVariableType.Enum)
					variables[v.name] = new SageEnumVariable(v.name);
				else
					variables[v.name] = new SageTriggerVariable(v.name);
			}
			foreach (var g in config.stateGraphs)
			{
				var graph = new SageStateGraph(g.name);
				if (g.states != null)
					foreach (var s in g.states)
						graph.GetState(s);
				StateGraphs.Add(graph);
			}
		}

		public SageVariable FindVariable(string name)
		{
			SageVariable v;
			return variables.TryGetValue(name, out v) ? v : null;
		}

		public SageStateGraph FindStateGraph(string name)
		{
			return StateGraphs.Find(g => g.Name == name);
		}

		/// <summary>The stand-in plays no layered animation, so every animation state counts as primary.</summary>
		public bool IsPrimaryAnimationState(AnimationState state)
		{
			return true;
		}

		public override string ToString()
		{
			return Name;
		}
	}

	public static class SageFactory
	{
		public static SageBaseLibrary CreateLibrary(string name, SageLibraryConfig config, SageRetargetInfo retarget, bool runtime)
		{
			return new SageBaseLibrary(name, config, retarget);
		}
	}
}

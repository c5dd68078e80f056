using System;
using Seltalia.Shared;

namespace Seltalia.Client
{
	/// <summary>The visual jobs a VisualBrain runs; the value indexes its job list.</summary>
	public enum VisualBrainCommand
	{
		nothing,
		idle,
		state,
		trigger_state,
	}

	/// <summary>Names of the parameters of a visual command.</summary>
	public enum VisualCommandName
	{
		Target,
	}

	/// <summary>One named parameter of a visual command.</summary>
	[Serializable]
	public struct VisualCommandParam
	{
		public VisualCommandName name;
		public MecanimParameter value;

		public VisualCommandParam(VisualCommandName name, MecanimParameter value)
		{
			this.name = name;
			this.value = value;
		}
	}
}

/*
 * A value-type list of named Mecanim parameters passed to visual activities. Get searches it
 * linearly and returns the first entry with the name, and GetRequired also logs an error on
 * failure.
 */
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
	public struct VisualCommandParamList
	{
		public VisualCommandParam[] parameters;

		public VisualCommandParamList(VisualCommandParam[] parameters)
		{
			this.parameters = parameters;
		}

		public bool GetRequired(VisualCommandName name, out MecanimParameter value)
		{
			GetResult result = Get(name, out value);
			if(result != Client.VisualCommandParamList.GetResult.success)
			{
				Debug.LogError("Failed to get required VisualJobParameter " + name + ", reason: " + result);
				return false;
			}

			return true;
		}

		public GetResult Get(VisualCommandName name, out MecanimParameter value)
		{
			for(int i = 0; i < parameters.Length; ++i)
			{
				if (parameters[i].name == name)
				{
					value = parameters[i].value;
					return GetResult.success;
				}
			}

			// An out parameter must be assigned, so a miss still sets this value; callers should
			// go by the returned result.
			value = MecanimParameter.TRIGGER_START;
			return GetResult.missing;			
		}

		public enum GetResult
		{
			success,
			missing,
			wrong_type,
		}
	}
}

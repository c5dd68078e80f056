/*
 * Helper commands that are called from console input to inspect the picked object, move the camera
 * and read Sage state graphs. Id reports what is under the mouse. Goto reduces many argument kinds
 * to one Pos before moving the camera. PrintSageActiveNode walks nested state machines and returns
 * a path string.
 */
using System;
using Seltalia.Shared;
using SageInternal;
using UnityEngine;
using Biped;
using Object = UnityEngine.Object;
using System.Linq;
using System.Text;

namespace Seltalia.Client.ConsoleUtils
{
	public class C
	{
		public static string Id()
		{
			if (Picking.instance.selectableUnderMouse == null)
			{
				return "nothing under mouse";
			}
			var erc = Picking.instance.selectableUnderMouse.GetComponent<EntityReference>();
			if (erc == null)
			{
				return "client-only object under mouse: '" + Picking.instance.selectableUnderMouse.gameObject + "'";
			}
			return erc.serverEntityId.ToString();
		}

		/// <summary>
		/// Each check converts o one step further: a Component becomes its GameObject, then its
		/// position, then a Pos, so every accepted kind reaches the final move. An id with no
		/// matching entity, or any other type, does nothing.
		/// </summary>
		public static void Goto(object o)
		{
			if (o is int)
			{
				int id = (int)o;
				// Scans every loaded EntityReference, and the first one with a matching id wins.
				EntityReference[] eius = Object.FindObjectsOfType<EntityReference>();
				foreach (EntityReference eiu in eius)
				{
					if (eiu.serverEntityId == id)
					{
						GodsCamera.instance.MoveCameraTo(eiu.transform.position);
						return;
					}
				}
				return;
			}

			if (o is Component)
			{
				o = ((Component)o).gameObject;
			}
			if (o is GameObject)
			{
				o = ((GameObject)o).transform.position;
			}
			if (o is Vector3)
			{
				o = ((Vector3)o).ToPos();
			}
			if (o is SeltaliaAsync.Evil.Tile)
			{
				o = ((SeltaliaAsync.Evil.Tile)o).Center;
			}
			if (o is PosHead)
			{
				o = ((PosHead)o).Position;
			}
			if (o is Pos)
			{
				GodsCamera.instance.MoveCameraTo(((Pos)o).ToVector3Ground());
				return;
			}
		}

		public static string PrintSageActiveNode(GameObject go)
		{
			var sc = go.GetComponent<SageController>();
			if (sc == null)
			{
				return "No sage controller found";
			}
			var sb = new StringBuilder();
			// The walk starts at the graph named "Default". The result reads like
			// "Default->Sub->StateName".
			TraverseGraphToActiveNode(sc.LibraryRuntime.FindStateGraph("Default"), sb);
			return sb.ToString();
		}

		private static void TraverseGraphToActiveNode(SageStateGraph graph, StringBuilder result)
		{
			result.Append(graph.Name);
			result.Append("->");
			var sg = graph.CurrentStateSlot;
			// The walk recurses while the current slot is a state machine node with its own graph,
			// appending each graph name and "->". It ends with the innermost current state name.
			var ssg = sg as SageStateMachineStateNodeSlot;
			if (ssg != null && ssg.StateGraph != null)
			{
				TraverseGraphToActiveNode(ssg.StateGraph, result);
			}
			else
			{
				result.Append(graph.CurrentStateName);
			}
		}
	}
}

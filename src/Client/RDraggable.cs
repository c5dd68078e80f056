/*
 * Declares a remote stub with no server calls; it holds only a default constructor.
 */
using Seltalia;
using Seltalia.Internal;
using Seltalia.Internal.Client;
using Seltalia.Shared;
using SeltaliaAsync.Evil;
using UnityEngine;

namespace Seltalia.Client
{
	[RemoteStubForAttribute("Draggable")]
	public class RDraggable
	{
		public RDraggable () {}

	} // class Draggable
} // namespace Seltalia.Client

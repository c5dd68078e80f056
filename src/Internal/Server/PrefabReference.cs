/*
 * Component holding a persisted integer index that starts at -1 and is exposed read-only through
 * TemplateIndex, together with a fixed construction priority of
 * ComponentCreationPriority.PrefabReference.
 */
namespace Seltalia.Internal.Server
{
	using Seltalia.Server;
	using System;
	using System.Runtime.CompilerServices;
	
	[Seltalia.Shared.Hidden]
	public class PrefabReference : IComponent, IComponentSynch, IComponentPriorized, Seltalia.Shared.IValidatableObject
	{
		[NonSerialized]
		public bool OnlyOnceChild;
		
		[Seltalia.Shared.Hidden]
		[Persist]
		private int templateIndex = -1;
		
		public PrefabReference()
		{
		}
		
		public Entity Entity { get; private set; }
		public int TemplateIndex {[MethodImpl(MethodImplOptions.AggressiveInlining)] get { return templateIndex; }}
		public ComponentCreationPriority ConstructionPriority { get { return ComponentCreationPriority.PrefabReference; }}
	}
}

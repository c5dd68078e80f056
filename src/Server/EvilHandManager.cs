/*
 * On first creation, spawns one entity from the persisted template under this manager's owner and
 * keeps its ServerEvilHand component; owner and reference are set between BeginCreate and
 * EndCreate, before the entity is finished.
 */
using Seltalia.Shared;

namespace Seltalia.Server
	{
	public class EvilHandManager : ManagerComponent<EvilHandManager>, IComponentCreationCallback
		{
		[EvilRequireComponent(typeof(ServerEvilHand))]
		[NoSceneTemplates]
		[Persist]
		EntityTemplate template;

		[AllowNull]
		[Hidden]
		[Persist]
		public ServerEvilHand EvilHand { get; private set; }

		public void OnEndCreate(bool newCreated)
			{
			if (newCreated)
				{
				var entity = World.BeginCreate(template);
				entity.Owner = Entity.Owner;
				EvilHand = entity.Cmp<ServerEvilHand>();
				World.EndCreate(entity);
				}
			}
		}
	}

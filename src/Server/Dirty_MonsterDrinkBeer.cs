namespace Seltalia.Server  
{  
    /// <summary>
    /// Static helpers that mark the DrinkBeerBarrel position as changed.
    /// </summary>
    public class Dirty_MonsterDrinkBeer  
    {  
        public Dirty_MonsterDrinkBeer() {}  

		/// <summary>
		/// A null entity is reported and skipped. The Pos value is not validated.
		/// </summary>
		public static void DrinkBeerBarrel (Entity entity, Pos newValue)
		{
			LoggingBase<IComponent>.AssertC (entity, entity != null, "Cannot SetDirty on a null entity: DrinkBeerBarrel", new object[0]);
			if (entity == null)
				return;
			DrinkBeerBarrel (entity.Id, newValue);
		}
				
		/// <summary>
		/// A component without an owning Entity is reported and skipped.
		/// </summary>
		public static void DrinkBeerBarrel (IComponent comp, Pos newValue)
		{
			LoggingBase<IComponent>.Assert (comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: DrinkBeerBarrel");
			if (comp == null || comp.Entity == null)
				return;
			DrinkBeerBarrel (comp.Entity.Id, newValue);
		}

		/// <summary>
		/// Only place the DrinkBeerBarrel code is set. The generic type must stay Pos to match the
		/// value.
		/// </summary>
		private static void DrinkBeerBarrel (int entityId, Pos newValue)
		{
			NOMServer.Instance.SetDirty<Pos> (entityId, 45806, newValue);
		}

    }  
}  

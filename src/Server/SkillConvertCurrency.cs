/*
 * Converts the currency in an affected entity's CurrencyPile from one currency manager to another.
 * It spawns loot of the target currency at the entity's position and then charges the old amount
 * to the source manager. The payment is taken first from the tiles that the entity's bounds touch,
 * and only the remainder from the manager in general.
 */
using System;
using Seltalia;
using Seltalia.Shared;
using SeltaliaAsync.Evil;
using UnityEngine;
using Math = System.Math;

namespace Seltalia.Server
{
	public class SkillConvertCurrency : SkillComponent
	{
		[NoAllowAbstract, NoAllowNull, NeedsInterfaceOrBase(typeof(CurrencyManagerBase)), Persist]
		Type sourceCurrencyManager;

		[NoAllowNull, NoAllowAbstract, NeedsInterfaceOrBase(typeof(CurrencyManagerBase)), Persist]
		Type targetCurrencyManager;

		/// <summary>
		/// Example: a pile of 40 with exchangeRate 2 yields 80 target currency as loot, and 40 is
		/// then paid from the source.
		/// </summary>
		[Persist, Description("As a factor newCurrency/oldCurrency (2 -> get two new currency for each old currency")]
		float exchangeRate = 1;

		public override void OnEntityAffected (Entity e)
		{
			var pile = e.Cmp<CurrencyPile> ();
			if (pile == null) {
				Fail("Cannot apply BuffConvertCurrency to {0}, because its missing an CurrencyPile component", e);
				return;
			}

			var target = ManagerComponentHelper.GetInstance(e.Owner, targetCurrencyManager) as CurrencyManagerBase;
			// Without the target manager, nothing is created and nothing is paid.
			if (target == null) return;
			var oldCurrency = pile.Current;
			var newCurrency = oldCurrency*exchangeRate;
			target.AddOrCreateLootAtPosition(newCurrency, e.Location.Position, null);

			Pay (e, oldCurrency);
		}

		void Pay (Entity e, float amount) {
			var source = ManagerComponentHelper.GetInstance(e.Owner, sourceCurrencyManager) as CurrencyManagerBase;
			if (source == null) return;

			var bounds = GimmickDimensionRequirement.GetBounds(e);
			var tileField = e.Location.Tile.GetTileField();
			if (tileField != null) {
				// Each tile reduces amount by what it pays; the loop stops as soon as amount
				// reaches zero or below.
				foreach (var tile in bounds.GetAllTouchedTiles(tileField.internalData)) {
					source.PayFrom (tile, ref amount);
					if (amount <= 0) {
						return;
					}
				}
			}
			// Reached only when the touched tiles did not cover the full amount, or when there is
			// no tile field.
			source.PayAsMuchAsPossible (ref amount);
		}
	}
}

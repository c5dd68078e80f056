/*
 * Records a currency amount reserved on a tile by the issuing manager; disposing hands the token
 * back to that manager to unreserve, and _CleanManager detaches it.
 */
using System;
using SeltaliaAsync.Evil;

namespace Seltalia.Server {
	public class CurrencyReserveToken : IDisposable {
		Tile		tile;
		float		amount;
		CurrencyManagerBase	manager;
		internal CurrencyReserveToken(Tile tile, float amount, CurrencyManagerBase manager) { this.tile = tile; this.amount = amount; this.manager = manager; }
		public Tile Tile { get { return this.tile; } }
		public float Amount { get { return this.amount; } }
		public CurrencyManagerBase Manager { get { return this.manager; } }

		public void Dispose() { if(this.manager.IsValid()) this.manager.Unreserve(this); }

		/// <summary>
		/// Returns false once _CleanManager has cleared the manager; otherwise the manager decides
		/// whether the token is still available.
		/// </summary>
		public bool IsAvailable { get { if(this.manager == null) return false; return this.manager.IsReserveTokenAvailable(this); } }

		internal void _CleanManager() {
			this.manager = null;
		}
	}
}

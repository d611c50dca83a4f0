using System;

namespace Belvinia.Entities
{
	/// <summary>
	/// A purchase with in-game currency, as the server recorded it.
	/// </summary>
	[Serializable]
	public class BuyTransaction : RelationElement
	{
		public override string TypeInFilter { get { return "Transaction.Buy"; } }
	}
}

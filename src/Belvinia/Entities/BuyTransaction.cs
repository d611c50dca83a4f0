using System;
using System.Collections.Generic;

namespace Belvinia.Entities
{
	/// <summary>
	/// A purchase with in-game currency, as the server recorded it: the price, quantity and item or package
	/// sent are in properties.
	/// </summary>
	[Serializable]
	public class BuyTransaction : RelationElement
	{
		public Dictionary<string, object> properties { get; set; }

		public override string TypeInFilter { get { return "Transaction.Buy"; } }
	}
}

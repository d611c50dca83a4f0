using System;
using System.Collections.Generic;

namespace Belvinia.Entities
{
	/// <summary>
	/// A price: currency item label to amount, e.g. C_GEM to 10.
	/// </summary>
	[Serializable]
	public class Price : Dictionary<string, uint>
	{
	}
}

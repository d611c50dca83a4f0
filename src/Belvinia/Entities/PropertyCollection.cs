using System;
using System.Collections.Generic;

namespace Belvinia.Entities
{
	/// <summary>
	/// Free-form properties of an entity, by name. Values read from the server are strings, numbers
	/// (long, double), booleans, or JSON objects and arrays for nested values.
	/// </summary>
	[Serializable]
	public class PropertyCollection : Dictionary<string, object>
	{
	}
}

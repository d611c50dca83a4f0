using System;
using System.Collections.Generic;

namespace Belvinia.Entities
{
	/// <summary>
	/// An element of a relation that the server keeps for a profile (its inventory, its friends, a
	/// purchase). The relation type travels as relation_type.
	/// </summary>
	[Serializable]
	public abstract class RelationElement : Entity
	{
		public string relation_id { get; set; }
		public string element_id { get; set; }

		/// <summary>
		/// The relation_type of this kind of relation.
		/// </summary>
		[JsonIgnore]
		public abstract string TypeInFilter { get; }

		[JsonIgnore]
		public override string ID { get { return relation_id; } set { relation_id = value; } }

		public override Dictionary<string, object> ToDictionary(bool skipNulls = false)
		{
			Dictionary<string, object> result = new Dictionary<string, object>();
			AddValueToDictionary("relation_id", relation_id, skipNulls, ref result);
			AddValueToDictionary("relation_type", TypeInFilter, skipNulls, ref result);
			AddValueToDictionary("element_id", element_id, skipNulls, ref result);
			return result;
		}
	}
}

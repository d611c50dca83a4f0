using System;

namespace Belvinia
{
	/// <summary>
	/// Keeps a property out of an entity's JSON: Entity.ToDictionary and JSONConverter skip it, in both
	/// directions. Overrides of a marked property are skipped too.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
	public class JsonIgnoreAttribute : Attribute
	{
	}
}

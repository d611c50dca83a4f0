/*
 * Holds the query options a request can carry: filters keyed by field name, free-text searches,
 * joins, paging through Limit and Offset, and an optional sort. Each constructor fills every
 * collection it is not given with an empty one. FilterCollection.FromEntity turns an entity's
 * dictionary form into plain value filters, flattening nested property collections into the same
 * level.
 */
using System;
using System.Collections.Generic;
using Belvinia.Entities;

namespace Belvinia
{
	public class Criteria
	{
        public Criteria()
        {
            Filters = new FilterCollection();
            Searches = new SearchCollection();
            Joins = new JoinCollection();
        }

        /// <summary>
        /// The passed collection is stored as given, so a null argument leaves Filters null.
        /// </summary>
        public Criteria(FilterCollection filterCollection)
        {
            Filters = filterCollection;
            Searches = new SearchCollection();
            Joins = new JoinCollection();
        }

        public Criteria(SearchCollection searchCollection)
        {
            Filters = new FilterCollection();
            Searches = searchCollection;
            Joins = new JoinCollection();
        }

        public FilterCollection Filters { get; set; }
        public SearchCollection Searches { get; set; }
        public uint? Limit { get; set; }
        public uint? Offset { get; set; }
        public Ord? OrderBy { get; set; }
        public JoinCollection Joins { get; set; }

        public struct Filter
        {
            /// <summary>
            /// Builds a filter with only Value set; Operator and PropertyCastType stay null.
            /// </summary>
            public static Filter FromValue(object value)
            {
                return new Filter { Value = value };
            }

            public object Value { get; set; }
            /// <summary>
            /// Null when no comparison was chosen, as with filters made by FromValue.
            /// </summary>
            public Operators? Operator { get; set; }
            public Type PropertyCastType { get; set; }

            public enum Operators
            {
                equals,
                not_equals,
                greater,
                greater_equals,
                lesser_equals,
                lesser
            }
        }

        public struct Ord
        {
            public string Field { get; set; }
            public SortOrders Order { get; set; }
            public Type PropertyCastType { get; set; }

            public enum SortOrders
            {
                asc,
                desc
            }
        }

        public class FilterCollection : Dictionary<string, Filter>
        {
            public FilterCollection() { }

            public static FilterCollection FromEntity(Entity entity, bool treatEmptyStringsAsNulls = false)
            {
                FilterCollection filters = new FilterCollection();
                // Keys of a nested PropertyCollection are added without the outer key, so they
                // must not collide with other keys: Dictionary.Add throws ArgumentException on a
                // duplicate.
                foreach (KeyValuePair<string, object> item in entity.ToDictionary(true))
                {
                    if (item.Value is PropertyCollection)
                    {
                        foreach (KeyValuePair<string, object> itemPart in item.Value as PropertyCollection)
                        {
                            _add(itemPart.Key, itemPart.Value, treatEmptyStringsAsNulls, ref filters);
                        }
                    }
                    else
                    {
                        _add(item.Key, item.Value, treatEmptyStringsAsNulls, ref filters);
                    }
                }

                return filters;
            }

            /// <summary>
            /// As with the rest of the collection, adding a key that is already present throws.
            /// </summary>
            public void AddSimpleValueFilter(string key, object value)
            {
                this.Add(key, Filter.FromValue(value));
            }

            private static void _add(string key, object value, bool treatEmptyStringsAsNulls, ref FilterCollection filters)
            {
                // The value is skipped only when all three conditions hold: the flag is set, the
                // value is a string, and it is empty. Example: with the flag set, "" is dropped
                // but null is kept, because null is not a String.
                if (!treatEmptyStringsAsNulls || !(value is String) || !String.IsNullOrEmpty(value as String))
                {
                    filters.Add(key, new Filter
                    {
                        Value = value
                    });
                }
            }
        }

        public class SearchCollection : Dictionary<string, string> { }

        public class JoinCollection : Dictionary<string, IEnumerable<string>> { }
	}
}

/*
 * Decides whether two non-generic collections hold equal items in the same order, recursing into
 * nested collections. Each pair of items is first compared by reference, then as nested
 * collections. Otherwise both items must be non-null and of the same runtime type. Entity
 * subclasses are then compared with GetDifferences, value types go through areKeyValuePairsEqual,
 * and everything else uses Equals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Belvinia.Entities;

namespace Belvinia {
	public class ComparisionUtils
	{
	    public ComparisionUtils()
	    {
	    }
		
		public static bool AreCollectionsSame(ICollection original, ICollection updated)
		{
			if (updated == null && original == null)
				return(true);
			if (updated == null && original != null)
				return(false);
			if (updated != null && original == null)
				return(false);
			// Both enumerators are advanced once so that Current points at the first item before
			// the loop; the loop then advances them in step after each matched pair.
			IEnumerator originalEnumerator = original.GetEnumerator();
			IEnumerator updatedEnumerator = updated.GetEnumerator();
			originalEnumerator.MoveNext();
			updatedEnumerator.MoveNext();
			// Differing counts end the comparison early; equal counts let the loop run Count times
			// over both sequences.
			if(original.Count != updated.Count)
			 return false;
			
			for(int i=0; i < original.Count; i++)
			{
				if(originalEnumerator.Current == updatedEnumerator.Current) { originalEnumerator.MoveNext(); updatedEnumerator.MoveNext(); continue; }
				
				ICollection originalCollection = null;
				ICollection updatedCollection = null;
				originalCollection = originalEnumerator.Current as ICollection;
				updatedCollection = updatedEnumerator.Current as ICollection;
				if(originalCollection != null && updatedCollection != null)
				{
					if(!AreCollectionsSame(originalCollection, updatedCollection))
						return false;
				}
				else
				{
					if(originalEnumerator.Current == null || updatedEnumerator.Current == null)
						return false ;
					var originalItemType = originalEnumerator.Current.GetType();
					var updatedItemType = updatedEnumerator.Current.GetType();
					if(originalItemType != updatedItemType) 
					  return false;
					
					if(originalItemType.IsSubclassOf(typeof(Entity)))
					{
						Entity originalEntity = null;
						Entity updatedEntity = null;
						originalEntity = originalEnumerator.Current as Entity;
						updatedEntity = updatedEnumerator.Current as Entity;
						// A non-null result from GetDifferences is treated as a difference.
						if(originalEntity.GetDifferences(updatedEntity) != null)
						   return false ;
					}
					else if(originalItemType.IsValueType && updatedItemType.IsValueType)
					{
						if(!areKeyValuePairsEqual(originalEnumerator.Current, updatedEnumerator.Current))
						   return false ;
					}
					else if(!originalEnumerator.Current.Equals(updatedEnumerator.Current)) 
						return false ;
				}
				
				originalEnumerator.MoveNext();
				updatedEnumerator.MoveNext();
			}
			return true ;
		}
		
		static bool areKeyValuePairsEqual(object first, object second)
		{
			try{
				// Unboxing to KeyValuePair<string, object> works only for that exact type, so
				// other value types fall to the catch below. Example: ("a", 1) against ("a", 1)
				// passes the key check, and object.Equals on the boxed ints returns true.
				KeyValuePair<string, object> firstItem = (KeyValuePair<string, object>)first;
				KeyValuePair<string, object> secondItem = (KeyValuePair<string, object>)second;
				if(firstItem.Key != secondItem.Key)
					return false;
				// Null values are equal only to null.
				if(!object.Equals(firstItem.Value, secondItem.Value))
					return false;
				return true;
			}
			catch(InvalidCastException)
			{
				//some value types are not key-value pairs
				return true;
			}
		}
	}
}

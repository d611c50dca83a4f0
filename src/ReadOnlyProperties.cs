/*
 * Read-only profile data made of card counts keyed by string and a GachaStatus. It is compared by
 * value, hashed from the card counts and converted to a dictionary under the property names.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Belvinia.Entities;

[System.Serializable]
public class ReadOnlyProperties : Entity
{
    public Dictionary<string, int> card_collection { get; set; }
    public GachaStatus gacha_status { get; set; }
    public override bool Equals(object obj)
    {
        ReadOnlyProperties other = obj as ReadOnlyProperties;
        if (other != null)
        {
            // The gacha status is checked first through GachaStatus.Equals, and card_collection is
            // compared only if it matches.
            if (!this.gacha_status.Equals(other.gacha_status))
                return false;
            if (this.card_collection == null && other.card_collection == null)
                return true;
            if (this.card_collection == null || other.card_collection == null)
                return false;            
            // Equal counts plus a match for every key in this map mean both maps hold the same
            // pairs. A key missing from other throws KeyNotFoundException, which is caught below
            // and treated as unequal. For example, {"1":2} against {"3":2} has equal counts but
            // fails on "1".
            if (this.card_collection.Keys.Count != other.card_collection.Keys.Count)
                return false;
            try
            {
                foreach (string key in this.card_collection.Keys)
                {
                    if (this.card_collection[key] != other.card_collection[key])
                        return false;
                }
                return true;
            }
            catch (KeyNotFoundException)
            {
                return false;
            }            
        }
        else
        {
            return base.Equals(obj);
        }
    }

    /// <summary>
    /// Sums each key, parsed as an integer, times its count, so keys must be numeric strings. For
    /// example, {"5":2, "7":1} gives 10 + 7 = 17.
    /// </summary>
    public override int GetHashCode()
    {
        int value = 0;
        foreach(string key in this.card_collection.Keys)
        {
            value += System.Convert.ToInt32(key)*this.card_collection[key];
        }
        return value;
    }

    public override string ID
    {
        get
        {
            throw new NotImplementedException();
        }
        set
        {
            throw new NotImplementedException();
        }
    }
        
    public override Dictionary<string, object> ToDictionary(bool skipNulls)
    {
        Dictionary<string, object> result = new Dictionary<string, object>();
        AddValueToDictionary("card_collection", this.card_collection, skipNulls, ref result);
        AddValueToDictionary("gacha_status", this.gacha_status, skipNulls, ref result);
        return result;
    }
        
}

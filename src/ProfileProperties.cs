/*
 * A profile record of string properties plus a nested read_only block, which also works like a
 * string-keyed dictionary over its own properties. The indexer, ContainsKey, Add, Remove and
 * TryGetValue each scan one cached reflection array for a property whose name matches the key
 * exactly, case included, and then call its getter or setter. An unknown key throws
 * ArgumentException from the indexer and from Add, while ContainsKey, Remove and TryGetValue
 * return false for it. Equals and the hash cover only some of the fields, and ToDictionary writes
 * out every declared data field under its property name.
 */
using System.Reflection;
using Belvinia.Entities;
using System;
using System.Collections.Generic;

public class ProfileProperties : Entity
{
    /// <summary>
    /// One cache shared by all instances, filled on first access through PublicProperties and
    /// reused after that.
    /// </summary>
    private static PropertyInfo[] publicProperties = null;
    private static PropertyInfo[] PublicProperties
    {
        get
        {
            if (publicProperties == null)
                publicProperties = typeof(ProfileProperties).GetProperties();

            return publicProperties;
        }
    }

    public string StagesProgression { get; set; }
    public string inventory_id { get; set; }
    public string RacesProgression { get; set; }
    public string CardsCollection { get; set; }
    public string OldTournamentTag { get; set; }
    public string TournamentTag { get; set; }
    public string Name { get; set; }
    public string LeaderCard { get; set; }
    public string FacebookId { get; set; }
    public string EnergyRefillDate { get; set; }
    public string TotalHonorPoints { get; set; }
    public string DailyReward { get; set; }
    public string TutoProgress { get; set; }
    public string DailyCoupon { get; set; }
    public string friend_relation_id { get; set; } //string
    public ReadOnlyProperties read_only { get; set; }

    /// <summary>
    /// Getting returns the property's current value, which is null when unset. Setting a property
    /// that has no public setter is silently ignored. An unknown key throws in both directions.
    /// </summary>
    public object this[string key]
    {
        get
        {
            foreach (PropertyInfo p in PublicProperties)
            {
                if (p.Name == key)
                {
                    MethodInfo getPropertyMethod = p.GetGetMethod();
                    return getPropertyMethod.Invoke(this, null);
                }
            }
            informAboutNotUpdatedClassDefinition(key);
            return null;
        }
        set
        {
            foreach (PropertyInfo p in PublicProperties)
            {
                if (p.Name == key)
                {
                    MethodInfo setPropertyMethod = p.GetSetMethod();
                    if (setPropertyMethod != null)
                        setPropertyMethod.Invoke(this, new object[] { value });
                    return;
                }
            }
            informAboutNotUpdatedClassDefinition(key);
        }
    }

    /// <summary>
    /// True only when the property exists and its current value is non-null, so it returns false
    /// after Remove or before any assignment. Unknown keys also give false.
    /// </summary>
    public bool ContainsKey(string key)
    {
        foreach (PropertyInfo p in PublicProperties)
        {
            if (p.Name == key)
            {
                MethodInfo getPropertyMethod = p.GetGetMethod();
                if (getPropertyMethod != null)
                {
                    if (getPropertyMethod.Invoke(this, null) != null)
                        return true;
                    else
                        return false;
                }
                return false;
            }
        }
        return false;
    }
    /// <summary>
    /// Works like Dictionary.Add: the value is written only while the property is null, so
    /// Add("Name", "A") followed by Add("Name", "B") throws ArgumentException on the second call.
    /// </summary>
    public void Add(string key, object value)
    {
        if (key == null)
            throw new ArgumentNullException();                
        foreach (PropertyInfo p in PublicProperties)
        {
            if (p.Name == key)
            {
                MethodInfo getPropertyMethod = p.GetGetMethod();
                if (getPropertyMethod != null && getPropertyMethod.Invoke(this, null) == null)
                {
                    MethodInfo setPropertyMethod = p.GetSetMethod();                    
                    setPropertyMethod.Invoke(this, new object[] { value });                    
                    return;
                }
                else
                    throw new ArgumentException();
            }
        }
        informAboutNotUpdatedClassDefinition(key);
    }
    /// <summary>
    /// Sets the property to null and returns true for any known name, even one that is already null
    /// or has no setter. Unknown names return false instead of throwing.
    /// </summary>
    public bool Remove(string key)
    {
        if (key == null)
            throw new ArgumentNullException();
        foreach (PropertyInfo p in PublicProperties)
        {
            if (p.Name == key)
            {
                MethodInfo setPropertyMethod = p.GetSetMethod();                
                if (setPropertyMethod != null)
                    setPropertyMethod.Invoke(this, new object[] {null});
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns true for any known property even when its value is null, so callers must still check
    /// value. Unlike ContainsKey, true here means the property exists, not that it is set.
    /// </summary>
    public bool TryGetValue(string key, out object value)
    {
        if (key == null)
            throw new ArgumentNullException();
        foreach (PropertyInfo p in PublicProperties)
        {
            if (p.Name == key)
            {
                MethodInfo getPropertyMethod = p.GetGetMethod();
                value = getPropertyMethod.Invoke(this, null);
                return true;
            }
        }
        value = null;
        return false;
    }
    /// <summary>
    /// Compares ten string fields by value plus read_only. EnergyRefillDate, DailyReward,
    /// TutoProgress, DailyCoupon and friend_relation_id are not compared, so two profiles that
    /// differ only in those fields are equal.
    /// </summary>
    public override bool Equals(object obj)
    {
        ProfileProperties other = obj as ProfileProperties;
        if (other != null)
        {            
            if (this.StagesProgression != other.StagesProgression)
                return false;
            if (this.inventory_id != other.inventory_id)
                return false;
            if (this.RacesProgression != other.RacesProgression)
                return false;
            if (this.CardsCollection != other.CardsCollection)
                return false;
            if (this.OldTournamentTag != other.OldTournamentTag)
                return false;
            if (this.TournamentTag != other.TournamentTag)
                return false;
            if (this.Name != other.Name)
                return false;
            if (this.LeaderCard != other.LeaderCard)
                return false;            
            if (this.FacebookId != other.FacebookId)
                return false;
            if (this.TotalHonorPoints != other.TotalHonorPoints)
                return false;            
            return this.read_only.Equals(other.read_only);
        }
        else
        {
            return base.Equals(obj);
        }
    }
    /// <summary>
    /// Adds read_only's hash to inventory_id parsed as an integer. For example, a read_only hash of
    /// 40 and an inventory_id of "7" give 47. A null inventory_id converts to 0, and a non-numeric
    /// one throws FormatException.
    /// </summary>
    public override int GetHashCode()
    {
        return this.read_only.GetHashCode()+System.Convert.ToInt32(this.inventory_id);        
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

    /// <summary>
    /// Writes every data field, including the ones Equals skips, each under its property name with
    /// skipNulls passed through.
    /// </summary>
    public override Dictionary<string, object> ToDictionary(bool skipNulls)
    {
        Dictionary<string, object> result = new Dictionary<string, object>();
        AddValueToDictionary("StagesProgression", this.StagesProgression, skipNulls, ref result);
        AddValueToDictionary("inventory_id", this.inventory_id, skipNulls, ref result);
        AddValueToDictionary("RacesProgression", this.RacesProgression, skipNulls, ref result);
        AddValueToDictionary("CardsCollection", this.CardsCollection, skipNulls, ref result);
        AddValueToDictionary("OldTournamentTag", this.OldTournamentTag, skipNulls, ref result);
        AddValueToDictionary("TournamentTag", this.TournamentTag, skipNulls, ref result);
        AddValueToDictionary("Name", this.Name, skipNulls, ref result);
        AddValueToDictionary("LeaderCard", this.LeaderCard, skipNulls, ref result);
        AddValueToDictionary("FacebookId", this.FacebookId, skipNulls, ref result);        
        AddValueToDictionary("EnergyRefillDate", this.EnergyRefillDate, skipNulls, ref result);
        AddValueToDictionary("TotalHonorPoints", this.TotalHonorPoints, skipNulls, ref result);
        AddValueToDictionary("DailyReward", this.DailyReward, skipNulls, ref result);
        AddValueToDictionary("TutoProgress", this.TutoProgress, skipNulls, ref result);
        AddValueToDictionary("DailyCoupon", this.DailyCoupon, skipNulls, ref result);
        AddValueToDictionary("friend_relation_id", this.friend_relation_id, skipNulls, ref result);
        AddValueToDictionary("read_only", this.read_only, skipNulls, ref result);
        return result;
    }

    /// <summary>
    /// Throws instead of just reporting, and names the missing key in the ArgumentException
    /// message.
    /// </summary>
    private void informAboutNotUpdatedClassDefinition(string key)
    {
        throw new ArgumentException("Field: " + key + " is not present in class");
    }

}

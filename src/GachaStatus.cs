/*
 * Gacha state held as three int arrays named simple, super and hyper. Its equality compares the
 * arrays element by element, it has a sum-based hash, and it converts to a dictionary keyed by the
 * property names.
 */
using System;
using System.Collections.Generic;

using Belvinia.Entities;

[System.Serializable]

public class GachaStatus : Entity
{
    public int[] simple { get; set; }
    public int[] super { get; set; }
    public int[] hyper { get; set; }
    /// <summary>
    /// Anything that is not a GachaStatus, including null, falls back to base.Equals.
    /// </summary>
    public override bool Equals(object obj)
    {
        GachaStatus other = obj as GachaStatus;
        if (other != null)
        {
            if (!this.areEqual(this.simple, other.simple))
                return false;
            if (!this.areEqual(this.super, other.super))
                return false;
            if (!this.areEqual(this.hyper, other.hyper))
                return false;
            return true;
        }
        else
        {
            return base.Equals(obj);
        }
    }

    /// <summary>
    /// Two null arrays count as equal but a single null does not. Order matters, so {1,2} and {2,1}
    /// differ.
    /// </summary>
    private bool areEqual(int[] first, int[] second)
    {
        if (first == null && second == null)
            return true;
        if (first == null || second == null)
            return false;
        if (first.Length != second.Length)
            return false;
        for (int i = 0; i < first.Length; i++)
            if (first[i] != second[i])
                return false;
        return true;
    }

    /// <summary>
    /// Sums each array and multiplies by 10 between the groups. For example, simple {1,2}, super
    /// {3} and hyper {4} give (3*10+3)*10+4 = 334.
    /// </summary>
    public override int GetHashCode()
    {
        int value = 0;
        for (int i = 0; i < this.simple.Length; i++)
            value += this.simple[i];
        value *= 10;
        for (int i = 0; i < this.super.Length; i++)
            value += this.super[i];
        value *= 10;
        for (int i = 0; i < this.hyper.Length; i++)
            value += this.hyper[i];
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

    /// <summary>
    /// Adds the three arrays under their property names and passes skipNulls through for each one.
    /// </summary>
    public override Dictionary<string, object> ToDictionary(bool skipNulls)
    {
        Dictionary<string, object> result = new Dictionary<string, object>();
        AddValueToDictionary("simple", this.simple, skipNulls, ref result);
        AddValueToDictionary("super", this.super, skipNulls, ref result);
        AddValueToDictionary("hyper", this.hyper, skipNulls, ref result);
        return result;
    }
}

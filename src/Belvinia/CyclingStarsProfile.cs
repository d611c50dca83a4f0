/*
 * Models a profile whose custom data lives in a ProfileProperties object, and exposes typed
 * key-value access over that object. It adds the object to the dictionary form built by the base
 * class. The factory allocates every nested property object so callers can write read_only fields
 * at once. Equality compares the scalar fields one by one and then the properties object, while
 * the hash uses only ID.
 */
using System;
using System.Collections.Generic;
using Belvinia.Entities;

namespace Belvinia
{
    /// <summary>
    /// SDK Profile class
    /// </summary>
    [Serializable]
    public class CyclingStarsProfile : AbstractProfile
    {
        #region members
        public ProfileProperties properties { get; set; }
        #endregion //members

        /// <summary>
        /// Casts whatever the properties indexer returns to T, so a stored value of another type
        /// makes the cast throw rather than convert.
        /// </summary>
        public override T GetKeyValueProperty<T>(string propertyName)
        {
            return (T)properties[propertyName];
        }

        public override void SetKeyValueProperty<T>(string propertyName, T value)
        {
            properties[propertyName] = value;
        }

        public override Dictionary<string, object> ToDictionary(bool skipNulls = false)
        {
            var result = base.ToDictionary(skipNulls);
            // Appends properties under the "properties" key after the base entries, passing
            // skipNulls through so a null properties object can be left out.
            AddValueToDictionary("properties", properties, skipNulls, ref result);
            return result;
        }

        /// <summary>
        /// Creates a profile with all nested property objects initialized.
        /// </summary>
        public static CyclingStarsProfile CreateWithAllSubobjectsInitialized()
        {
            // Allocates properties, then read_only, then gacha_status and an empty
            // card_collection, in that order because each assignment dereferences the object
            // created just before.
            CyclingStarsProfile profile = new CyclingStarsProfile();
            profile.properties = new ProfileProperties();
            profile.properties.read_only = new ReadOnlyProperties();
            profile.properties.read_only.gacha_status = new GachaStatus();
            profile.properties.read_only.card_collection = new Dictionary<string, int>();
            return profile;
        }

        public override bool Equals(object obj)
        {
            CyclingStarsProfile other = obj as CyclingStarsProfile;
            if (other != null)
            {
                if (id != other.id)
                {
                    return false;
                }
                if (account_id != other.account_id)
                {
                    return false;
                }
                if (name != other.name)
                {
                    return false;
                }
                if (ord != other.ord)
                {
                    return false;
                }
                if (created != other.created)
                {
                    return false;
                }
                if (is_active != other.is_active)
                {
                    return false;
                }
                if (application_id != other.application_id)
                {
                    return false;
                }
                return properties.Equals(other.properties);
            }
            // Any object that is not a CyclingStarsProfile, null included, is compared by the base
            // class.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return ID != null ? ID.GetHashCode() : 0;
        }
    }
}

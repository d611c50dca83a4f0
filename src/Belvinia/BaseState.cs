using System;
using Belvinia.Entities;

namespace Belvinia
{
    /// <summary>
    /// Base class for results.
    /// </summary>
    [Serializable]
    public abstract class BaseState : Entity
    {
        // ID hash code.
        public string id { get; set; }

        // Sequence number. Each subsequent state gets sequence
        // number greater by one than previous one.
        public uint? ord { get; set; }

        // Time of creation of given state.
        public DateTime? created { get; set; }

        // Parameters of last state action. Actual values of parameters
        // depend on action. Some values may not have any content, or they
        // may not even be present in given state.
        public PropertyCollection parameters { get; set; }

        // ID hash of player for whom the state was created.
        public string profile_id { get; set; }

        // Name of action that caused state change. Value can be obtained
        // from available_actions list from previous state.
        public string name { get; set; }

        // ID hash of state machine.
        public string state_machine_id { get; set; }

        /// <summary>
        /// ID maps to id without being serialized a second time.
        /// </summary>
        [JsonIgnore]
        public override string ID { get { return id; } set { id = value; } }
    }
}

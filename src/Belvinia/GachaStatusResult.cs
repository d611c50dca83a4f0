using System;

namespace Belvinia
{
    /// <summary>
    /// Result returned from Gacha.GachaStatus.
    /// </summary>
    [Serializable]
    public class GachaStatusResult : BaseState
    {
        // Structure contains parameters of action.
        public PropertyCollection properties { get; set; }

        /// <summary>
        /// Parameter class for GachaStatusResult.
        /// </summary>
        [Serializable]
        public class PropertyCollection
        {
            // Card pulls left in each schedule
            public int[] gacha_status { get; set; }
        }
    }
}

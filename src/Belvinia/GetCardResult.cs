using System;

namespace Belvinia
{
    /// <summary>
    /// Results returned from Gacha.GetCard.
    /// </summary>
    [Serializable]
    public class GetCardResult : BaseState
    {
        // Structure contains parameters of action.
        public PropertyCollection properties { get; set; }

        /// <summary>
        /// Parameter class for GetCardResult.
        /// </summary>
        [Serializable]
        public class PropertyCollection
        {
            // Card ID.
            public string card_id { get; set; }
        }
    }    
}

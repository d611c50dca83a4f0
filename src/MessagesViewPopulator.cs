using UnityEngine;
using Belvinia.Entities;

/// <summary>
/// Binds pooled message rows to BelviniaMessageData entries by data index.
/// </summary>
public class MessagesViewPopulator : BaseScrollViewPopulator {
    protected override void PopulateCell (GameObject Cell, int dataIndex)
    {
        MessageView tempView = Cell.GetComponent<MessageView>();
        
        BelviniaMessageData tempData = GetDataObjectAtIndex<BelviniaMessageData>(dataIndex);

        tempView.MessageData = tempData;
    }
}

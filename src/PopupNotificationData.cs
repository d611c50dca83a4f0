/*
 * Holds the settings for one notification popup: its title and message, type, image choice,
 * optional card, button labels, retry and cancel callbacks, and an exit flag.
 */
using System;
using UnityEngine;

/// <summary>
/// Données permettant de personnaliser une boîte de notification
/// </summary>
public class PopupNotificationData
{
    public string title;
    public string message;
    public MenuPopup_Notification.NotificationType type;
    public Action retryCallback;
    public Action cancelCallback;
    public MenuPopup_Notification.ImageToDisplayType imageToDisplay ; 
    
    public string retryButtonName;
    public string cancelButtonName;

    public bool useExit;
    public CardData cardToDisplay;
    
}

/*
 * Plain holder for a friend's name and picture link.
 */
using UnityEngine;

public class RaceSelectionFriendInfo
{
    internal string friendName;
    internal string profilePictureLink;
}

/*
 * Fills the unlock bar's labels: the localized wait-or-invite format with the day count
 * substituted, and a friend count shown as "1x " plus the localized friend word.
 */
using UnityEngine;
using UnityEngine.UI;

public class RaceSelectionTopBarUnlock : MonoBehaviour
{
    public Text waitTime;
    public Text friendToInvite;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void SetDaysToUnlock(int days)
    {
        waitTime.text = string.Format(Localization.Get("WAIT_OR_INVITE"), days);
    }
    public void SetNumberOfFriends(int friends = 1)
    {
        friendToInvite.text = friends.ToString() + "x " + Localization.Get("FRIEND");
    }
}

/*
 * Binds one leaderboard row to a PlayerDataForTrial: a medal sprite and the rank number, the
 * player's name, a space-grouped score, and a profile picture fetched through ImageDownloadable.
 * Callers set the row tint separately with SetBackground. The two methods share no state, so they
 * can run in either order. The labels, rank icon and background are null-checked, so a prefab may
 * leave them unassigned.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GameplayTrialEndLeaderboardLine : MonoBehaviour {

    public enum BackgroundType {
        YELLOW,
        GREY,
    }

    public Image backgroundSolid;
    public Sprite backgroundSolid_Grey;
    public Sprite backgroundSolid_Yellow;

    public Image rankIcon;
    public Sprite rankIcon_1;
    public Sprite rankIcon_2;
    public Sprite rankIcon_3;

    public Text rankLabel;

    public Text playerNameLabel;

    public Image playerPhoto;

    public ImageDownloadable PlayerPictureDownloadable;

    public Text playerScoreLabel;

    /// <summary>
    /// With no background Image assigned, nothing changes. The default branch can only be reached
    /// through an out-of-range cast value, and it falls back to the yellow sprite.
    /// </summary>
    public void SetBackground(BackgroundType backgroundType) {
        if(backgroundSolid != null) {
            switch(backgroundType) {
                case BackgroundType.GREY:
                    backgroundSolid.sprite = backgroundSolid_Grey;
                    break;
                case BackgroundType.YELLOW:
                    backgroundSolid.sprite = backgroundSolid_Yellow;
                    break;
                default:
                    backgroundSolid.sprite = backgroundSolid_Yellow;
                    break;
            }
        }
    }

    /// <summary>
    /// A null entry changes nothing. Ranks 1 to 3 take their medal sprite, or hide the icon when
    /// that sprite is unassigned. Any other rank hides the icon, so rank 7 shows only the label
    /// "7".
    /// </summary>
    public void SetUpForPlayerDataForTrial(PlayerDataForTrial pdft) {
        if(pdft != null) {
            switch(pdft.playerRank) {
                case 1:
                    if(rankIcon != null) {
                        if(rankIcon_1 != null) {
                            rankIcon.sprite = rankIcon_1;
                        } else {
                            rankIcon.gameObject.SetActive(false);
                        }
                    }
                    if(rankLabel != null) {
                        rankLabel.text = pdft.playerRank.ToString();
                    }
                    break;
                case 2:
                    if(rankIcon != null) {
                        if(rankIcon_2 != null) {
                            rankIcon.sprite = rankIcon_2;
                        } else {
                            rankIcon.gameObject.SetActive(false);
                        }
                    }
                    if(rankLabel != null) {
                        rankLabel.text = pdft.playerRank.ToString();
                    }
                    break;
                case 3:
                    if(rankIcon != null) {
                        if(rankIcon_3 != null) {
                            rankIcon.sprite = rankIcon_3;
                        } else {
                            rankIcon.gameObject.SetActive(false);
                        }
                    }
                    if(rankLabel != null) {
                        rankLabel.text = pdft.playerRank.ToString();
                    }
                    break;
                default:
                    if(rankIcon != null) {
                        rankIcon.gameObject.SetActive(false);
                    }
                    if(rankLabel != null) {
                        rankLabel.text = pdft.playerRank.ToString();
                    }
                    break;
            }

            if(playerNameLabel != null) {
                playerNameLabel.text = pdft.playerData.playerName;
            }
            
            if(playerScoreLabel != null) {
                // Each space in the pattern is a literal group separator, so 1234567 is shown as
                // "1 234 567".
                playerScoreLabel.text = pdft.playerScore.ToString("### ### ##0");
            }

            // A player without a Facebook id triggers no download, and the photo keeps what it
            // already shows. The local player's picture comes from GetUserPictureURL; anyone
            // else's comes from GetFriendPictureURL for their id, which is also passed to
            // SetDownload.
            if(!String.IsNullOrEmpty(pdft.playerData.FacebookId)) {
                if(pdft.playerData.FacebookId == GameDataManager.Instance.PlayerData.FacebookId) {
                    PlayerPictureDownloadable.SetDownload(FacebookManager.Instance.GetUserPictureURL(), GameDataManager.Instance.PlayerData.FacebookId);
                } else {
                    PlayerPictureDownloadable.SetDownload(FacebookManager.Instance.GetFriendPictureURL(pdft.playerData.FacebookId), pdft.playerData.FacebookId);
                }
            }
        }
    }

}

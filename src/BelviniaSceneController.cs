/*
 * Handlers for UI actions that drive the BelviniaManager, FacebookManager and GameDataManager
 * singletons for account creation, anonymous or Facebook login, friend management and card
 * syncing. Every request is asynchronous and takes a success and a failure callback, so each later
 * step runs only inside the success callback of the step before it. After a login, PlayerData is
 * filled from the profile, inventory and friend profiles that BelviniaManager holds, so those
 * reads must come after the login succeeds. The hub scene opens once the player has a card
 * collection, and the cards are requested first when PlayerData has none. Most of the other
 * handlers send one request and log the outcome.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Belvinia.Entities;
using System.Linq;

public class BelviniaSceneController : MonoBehaviour
{    
    void Start () {
	}
        
	// Update is called once per frame
	void Update () {
	
	}
    /// <summary>
    /// Chains account creation, anonymous login, local data loading and the hub scene in that
    /// order. A failed login only logs an error, so the player stays on this scene.
    /// </summary>
    public void PlayClicked()
    {
        Debug.Log("Create anonymous account");
        Singleton<BelviniaManager>.Instance.CreateAnonymousAccount(
            () =>
            {                
                Singleton<BelviniaManager>.Instance.LoginAnonymously(() =>
                {
                    Debug.Log("Logged in and synched data");
                    //load player cards data
                    Singleton<GameDataManager>.Instance.LoadCardsData();

                    //load profile
                    Debug.Log("BelviniaManager.Instance.CurrentProfile = " + Singleton<BelviniaManager>.Instance.CurrentProfile);

                    // Profile, inventory and friends are read from the BelviniaManager state,
                    // which login has filled in.
                    Singleton<GameDataManager>.Instance.PlayerData.LoadInfoFromServerProfile(Singleton<BelviniaManager>.Instance.CurrentProfile);
                    //load inventory
                    Singleton<GameDataManager>.Instance.PlayerData.LoadInfoFromServerInventory(Singleton<BelviniaManager>.Instance.CurrentInventory);                    
                    //load friends
                    Singleton<GameDataManager>.Instance.PlayerData.LoadFriendsFromServerProfiles(Singleton<BelviniaManager>.Instance.FriendProfileList);
                    // An empty collection after the profile is loaded means the cards must be
                    // requested first. The hub loads only in that request's success callback, and
                    // a failure only logs an error.
                    if (Singleton<GameDataManager>.Instance.PlayerData.CardCollection.Count == 0)
                    {
                        Singleton<BelviniaManager>.Instance.UpdatePlayerCardCollection(() =>
                            {                                
                                Singleton<SceneManager>.Instance.LoadScene("HUB_Main", false);
                            },
                            () =>
                            {
                                Debug.LogError("Logging error");
                            }
                        );                        
                    }
                    else
                    {
                        Singleton<SceneManager>.Instance.LoadScene("HUB_Main", false);
                    }
                },
                () =>
                {
                    Debug.LogError("Logging error");
                });
            }, null);
        
    }
    
    /// <summary>
    /// Changes nothing locally and only logs the outcome that BelviniaManager reports.
    /// </summary>
    public void EnableFacebookLogin()
    {
        Singleton<BelviniaManager>.Instance.EnableFacebookLogin(
            () =>
            {
                Debug.Log("Facebook login enabled");                
            },
            () =>
            {
                Debug.Log("Facebook login not enabled");
            });

    }
    
    /// <summary>
    /// Runs the same post-login sequence as PlayClicked but without account creation, so any change
    /// to how data loads after login has to be made in both places.
    /// </summary>
    public void LoginWithFacebook()
    {
        Singleton<BelviniaManager>.Instance.LoginWithFacebook(() =>
            {
                Debug.Log("Logged in and synched data");
                //load player cards data
                Singleton<GameDataManager>.Instance.LoadCardsData();

                //load profile                
                Singleton<GameDataManager>.Instance.PlayerData.LoadInfoFromServerProfile(Singleton<BelviniaManager>.Instance.CurrentProfile);
                //load inventory
                Singleton<GameDataManager>.Instance.PlayerData.LoadInfoFromServerInventory(Singleton<BelviniaManager>.Instance.CurrentInventory);                
                //load friends
                Singleton<GameDataManager>.Instance.PlayerData.LoadFriendsFromServerProfiles(Singleton<BelviniaManager>.Instance.FriendProfileList);
                if (Singleton<GameDataManager>.Instance.PlayerData.CardCollection.Count == 0)
                {
                    Singleton<BelviniaManager>.Instance.UpdatePlayerCardCollection(() =>
                    {                        
                        Singleton<SceneManager>.Instance.LoadScene("HUB_Main", false);
                    },
                    () =>
                    {
                        Debug.LogError("Logging error");
                    }
                    );
                }
                else
                {
                    Singleton<SceneManager>.Instance.LoadScene("HUB_Main", false);
                }
            },
            () =>
            {
                Debug.LogError("Logging error");                
            }
            );
        
    }
    
    public void DisableFacebookLogin()
    {        
        Singleton<BelviniaManager>.Instance.DisableFacebookLogin(
            () =>
            {
                Debug.Log("Facebook login disabled");                
            },
            () =>
            {
                Debug.Log("Facebook login not disabled");                
            });
    }
    
    /// <summary>
    /// Only logs how many friends FacebookManager returns and does not keep the list.
    /// </summary>
    public void GetFacebookFriends()
    {
        Singleton<FacebookManager>.Instance.GetFriends((list) =>
        {            
            Debug.Log("Number of friends " + list.Count);
        },(error)=> 
        {
            Debug.Log("get friends error "+error);
        });
    }
    
    
    /// <summary>
    /// Adds only the first friend returned, by its ID. With three friends, only friends[0] is sent
    /// to BelviniaManager and the other two are ignored.
    /// </summary>
    public void AddFacebookFriend()
    {        
        Singleton<FacebookManager>.Instance.GetFriends((friends) =>
        {
            // Guards the friends[0] access, so an empty list logs a warning instead of throwing.
            if (friends.Count >= 1)
            {                
                Singleton<BelviniaManager>.Instance.AddFacebookFriend(friends[0].ID, () =>
                {
                    Debug.Log("Friends " + friends[0].Name + " added through Belvinia");
                }, () =>
                {
                    Debug.LogWarning("Failed to add friend");
                });
            }
            else
            {
                Debug.LogWarning("No facebook friends available");
            }
        }, (error) =>
        {
            Debug.LogError("Failed to get facebook friends error :" + error);
        });
    }
    
    
    /// <summary>
    /// Passes the whole friend selection to BelviniaManager in one call, unlike AddFacebookFriend,
    /// which adds just the first friend.
    /// </summary>
    public void AddAllFacebookFriends()
    {
        Singleton<BelviniaManager>.Instance.AddAllFacebookFriends(() =>
        {
            Debug.Log("added all facebook friends");
        }, () =>
        {
            Debug.LogError("Error adding all facebook friends");
        });
    }
    
    /// <summary>
    /// FriendList is read only inside the success callback, after SynchronizeFriends has finished.
    /// </summary>
    public void GetBelviniaFriends()
    {
        Singleton<BelviniaManager>.Instance.SynchronizeFriends(() =>
        {
            Debug.Log("Friend List size = " + Singleton<BelviniaManager>.Instance.FriendList.Length);
        }, () =>
        {
            Debug.Log("Friend List error");
        });        
    }

    /// <summary>
    /// Requests a card update but, unlike the login paths, does not reload PlayerData afterward.
    /// </summary>
    public void UpdateCards()
    {
        Singleton<BelviniaManager>.Instance.UpdatePlayerCardCollection(() =>
        {
            Debug.Log("Cards updated");
        },
        () =>
        {
            Debug.Log("Cards not updated");
        });
                
    }

    /// <summary>
    /// Logs the server card string, then applies BelviniaManager's current profile to PlayerData
    /// again.
    /// </summary>
    public void GetCards()
    {                
        Debug.Log("Server cards = " + Singleton<BelviniaManager>.Instance.GetPlayerCardCollectionString());
        Singleton<GameDataManager>.Instance.PlayerData.LoadInfoFromServerProfile(Singleton<BelviniaManager>.Instance.CurrentProfile);        
    }

    /// <summary>
    /// Wipes all saved data through SaveLoadManager.DeleteAll.
    /// </summary>
    public void DeleteData()
    {
        SaveLoadManager.Instance.DeleteAll();
    }

}

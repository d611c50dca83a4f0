/*
 * Shows a localized hint strip with a tweened entrance and keeps it on screen for at least
 * durationThreshold seconds before the reverse tween hides it. Awake builds the list of hint keys,
 * ShowHintBar picks one at random and records the activation time, and HideHintBar delays the hide
 * by whatever part of the threshold is still left. HoldHintBar restarts that window. The isVisible
 * flag is set by ShowHintBar and cleared only by the DelayedAnimateReverse coroutine, so a new
 * hint is shown only after a reverse tween has started.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HintBar : MonoBehaviour
{

  public TweenForUi tween;
  public Text hintText;
  public List<string> hintList = new List<string>();
  /// <summary>
  /// Minimum number of seconds a shown hint stays visible, measured from activationTime.
  /// </summary>
  public float durationThreshold = 3f;

  /// <summary>
  /// Kept so HoldHintBar can cancel a hide that is already scheduled.
  /// </summary>
  Coroutine hideCoroutine;

  private static HintBar _Instance;
  private bool isVisible;
  private float activationTime;
  public static HintBar Instance
  {
    get
    {
      if (_Instance == null)
      {
        _Instance = FindObjectOfType(typeof(HintBar)) as HintBar;
      }
      return _Instance;
    }
    protected set
    {
      _Instance = value;
    }
  }

  void Awake()
  {
    if (_Instance == null)
    {
      Instance = this;
    }

    gameObject.SetActive(false);

    int startTip = -1;
    int endTip = -1;
    // Both parses must succeed, or the list set in the inspector is kept. For example, HINT_START
    // "3" and HINT_END "5" give the keys HINT003, HINT004 and HINT005. If start is greater than
    // end, the list ends up empty.
    if(Int32.TryParse(Localization.Get("HINT_START"),out startTip) && Int32.TryParse(Localization.Get("HINT_END"), out endTip)) {
        hintList.Clear();
        for(int i = startTip; i <= endTip; i++) {
            hintList.Add("HINT" + i.ToString("000"));
        }
    }
  }

  public void ShowHintBar(bool instant = false)
  {
      if (isVisible == false)
      {
          isVisible = true;
          tween.delay = 0f;
          if (hintList.Count > 0)
          {
              // The integer Random.Range excludes its maximum, so the index runs from 0 to Count -
              // 1.
              this.hintText.text = Localization.Get(hintList[UnityEngine.Random.Range(0, hintList.Count)]);
          }
          if (instant == false)
          {
      
              tween.Animate();
          }
          else
          {
              tween.SetAtEnd();
          }
          activationTime = Time.time;
      }
  }

  public void HideHintBar(bool instant = false)
  {
    if (instant == false)
    {
      float delay = 0f;
      // The remaining time is waited out first. With a threshold of 3 and a hint shown 1.2 s ago,
      // the delay is 1.8 s. After 3 s it is 0.
      if (Time.time - activationTime < durationThreshold)
      {
        delay = durationThreshold - (Time.time - activationTime);
      }
      // StartCoroutine needs an active object, so an inactive bar schedules no hide.
      if (this.gameObject.activeInHierarchy)
      {
        hideCoroutine = StartCoroutine(DelayedAnimateReverse(delay));
      }
       }
       else
       {
            tween.SetAtStart();
       }
  }

  public void ForceHideBar()
  {
        if (this.gameObject.activeInHierarchy)
        {
            hideCoroutine = StartCoroutine(DelayedAnimateReverse(0f));
        }
    }

    /// <summary>
    /// Restarts the full visibility window. It cancels this object's running LeanTween tweens,
    /// replays the entrance, replaces any pending hide and schedules a new one durationThreshold
    /// seconds from now.
    /// </summary>
    public void HoldHintBar()
  {
    activationTime = Time.time;
    if(LeanTween.isTweening(gameObject))
    {
      LeanTween.cancel(gameObject);
    }
    tween.Animate();
    if(hideCoroutine != null) {
      StopCoroutine(hideCoroutine);
    }
    if (this.gameObject.activeInHierarchy)
    {
      hideCoroutine = StartCoroutine(DelayedAnimateReverse(durationThreshold));
    }
  }

  public IEnumerator DelayedAnimateReverse(float delay)
  {
    yield return new WaitForSeconds(delay);

    tween.AnimateReversed();
    // Cleared only after the reverse tween starts, which lets the next ShowHintBar pick a new
    // hint.
    isVisible = false;
    yield return null;
  }
}

/*
 * Keeps a rider animator and a bicycle animator in step. AnimHashIDs turns the animator parameter
 * names into hashes once, in Awake, and RiderAnimationManager fires the same trigger, float and
 * playback speed on both animators. The last trigger fired is remembered as the current main
 * animation, so repeated Start calls for the same state do nothing, and every Stop call goes back
 * to the running trigger. Queries compare only against that remembered hash, not the animators'
 * live states.
 */
using UnityEngine;

public class AnimHashIDs : MonoBehaviour
{

    /// <summary>
    /// Every field here is 0 until Awake fills it.
    /// </summary>
    public int runningBool;
    public int turningLeft;
    public int turningRight;

    public int sprintBool;
    public int accelerateBool;
    public int rideFastBool;

    public int climbingBool;
    public int descendBool;

    public int win1;
    public int win2;

    public int SprintValue;
    

    /// <summary>
    /// Hashing once lets later calls pass ints instead of strings; RiderAnimationManager reads
    /// these values through HashIDs, so they are only usable after this Awake has run.
    /// </summary>
    void Awake()
    {
        runningBool= Animator.StringToHash("Run");
        turningLeft= Animator.StringToHash("TurnLeft");
        turningRight= Animator.StringToHash("TurnRight");

        sprintBool= Animator.StringToHash("Sprint");
        accelerateBool= Animator.StringToHash("Accelerate");
        rideFastBool= Animator.StringToHash("RideFast");

        climbingBool= Animator.StringToHash("Climb");
        descendBool= Animator.StringToHash("Descend");

        win1 = Animator.StringToHash("PlayWin 0");
        win2 = Animator.StringToHash("PlayWin 2");

        SprintValue = Animator.StringToHash("SprintValue");
    }
}

public class RiderAnimationManager : MonoBehaviour
{

    public Animator bicycleAnimator;
    public Animator riderAnimator;
    public AnimHashIDs HashIDs;

    /// <summary>
    /// Hash of the last trigger fired by SetAnim; starts at 0.
    /// </summary>
    private int currentMainAnimId;

    /// <summary>
    /// Copied to both animators' speed every frame in Update, so a change takes effect on the next
    /// frame; 1 is normal speed.
    /// </summary>
    public float PlaySpeedRatio = 1f;

    void Awake()
    {
        // AnimHashIDs is looked up on this same GameObject.
        HashIDs = GetComponent<AnimHashIDs>();
        if (bicycleAnimator == null || riderAnimator == null)
        {
            Debug.LogWarning("animators have not been assigned");
        }
    }

    void Update()
    {
        if (bicycleAnimator == null || riderAnimator == null)
        {
            return;
        }

        bicycleAnimator.speed = PlaySpeedRatio;
        riderAnimator.speed = PlaySpeedRatio;
    }

    public bool IsPlayingAnim(int hashId)
    {
        return currentMainAnimId == hashId;
    }

    public bool IsPlayingRunning()
    {
        return IsPlayingAnim(HashIDs.runningBool);
    }

    public bool IsPlayingTurnLeft()
    {
        return IsPlayingAnim(HashIDs.turningLeft);
    }

    public bool IsPlayingTurnRight()
    {
        return IsPlayingAnim(HashIDs.turningRight);
    }

    public bool IsPlayingSprint()
    {
        return IsPlayingAnim(HashIDs.sprintBool);
    }

    public bool IsPlayingRideFast()
    {
        return IsPlayingAnim(HashIDs.rideFastBool);
    }

    public bool IsPlayingAccelerate()
    {
        return IsPlayingAnim(HashIDs.accelerateBool);
    }

    public bool IsPlayingClimbing()
    {
        return IsPlayingAnim(HashIDs.climbingBool);
    }

    public bool IsPlayingDescend()
    {
        return IsPlayingAnim(HashIDs.descendBool);
    }

    /// <summary>
    /// Fires the trigger on both animators only when it differs from the current one, so calling
    /// StartSprint twice sets the trigger once.
    /// </summary>
    public void SetAnim(int hashId)
    {
        if (!IsPlayingAnim(hashId))
        {
            bicycleAnimator.SetTrigger(hashId);
            riderAnimator.SetTrigger(hashId);
            currentMainAnimId = hashId;
        }
    }

    public void StartRunning()
    {
        SetAnim(HashIDs.runningBool);
    }

    public void StartTurnLeft()
    {
        SetAnim(HashIDs.turningLeft);
    }

    /// <summary>
    /// Each Stop method switches to running without checking that its own animation is the one
    /// playing.
    /// </summary>
    public void StopTurnLeft()
    {
        StartRunning();
    }

    public void StartTurnRight()
    {
        SetAnim(HashIDs.turningRight);
    }

    public void StopTurnRight()
    {
        StartRunning();
    }

    public void StartSprint()
    {
        SetAnim(HashIDs.sprintBool);
    }

    public void StopSprint()
    {
        StartRunning();
    }

    public void StartAccelerate()
    {
        SetAnim(HashIDs.accelerateBool);
    }

    public void StopAccelerate()
    {
        StartRunning();
    }

    public void StartRideFast()
    {
        SetAnim(HashIDs.rideFastBool);
    }

    public void StopRideFast()
    {
        StartRunning();
    }

    public void StartClimbing()
    {
        SetAnim(HashIDs.climbingBool);
    }

    public void StopClimbing()
    {
        StartRunning();
    }

    public void StartDescend()
    {
        SetAnim(HashIDs.descendBool);
    }

    public void StopDescend()
    {
        StartRunning();
    }

    /// <summary>
    /// Only 1 and 2 map to win animations; any other number does nothing.
    /// </summary>
    public void PlayWinAnim(int numAnim)
    {
        if (numAnim == 1)
        {
            SetAnim(HashIDs.win1);
        }
        else if (numAnim == 2)
        {
            SetAnim(HashIDs.win2);
        }
    }
    /// <summary>
    /// Set directly rather than through SetAnim, so the current main animation is unchanged.
    /// </summary>
    public void SetSprintBlendValue(float value)
    {
        riderAnimator.SetFloat(HashIDs.SprintValue, value);
        bicycleAnimator.SetFloat(HashIDs.SprintValue, value);
    }
}

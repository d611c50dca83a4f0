/*
 * Aims this object at a point on a sphere given by latitude and longitude, easing its local
 * rotation there over transitionDuration seconds. SetCameraSpheralPosition sets the start and end
 * rotations and starts a LeanTween value tween, which moves timer from its current value up to
 * transitionDuration through OnLTUpdate. Each frame, Update slerps between the two rotations by
 * timer / transitionDuration. While the tween runs, the red trail is hidden and the yellow trail's
 * Animator is disabled, and both return once timer reaches the duration. Dragging rotates the
 * transform directly by the pointer delta.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CameraEarthViewRotation : MonoBehaviour, IDragHandler
{
    public Camera earthCamera;
    public GameObject yellowTrail;
    public GameObject redTrail;
    private Animator yellowAnim;
    private Quaternion from;
    private Quaternion to;
    private float timer;
    public float transitionDuration = 1f;
    public LeanTweenType leanTweenType = LeanTweenType.easeInOutSine;

    private void Awake()
    {
        // Start and end are equal, so Update's slerp holds the initial rotation until a position
        // is requested.
        from = transform.localRotation;
        to = transform.localRotation;
    }

    private void Start()
    {
        if (yellowTrail != null)
        {
            yellowAnim = yellowTrail.GetComponent<Animator>();
        }
    }

    public void SetCameraSpheralPosition(float radius, float latitude, float longitude, bool instant = false)
    {
        // Longitude is negated and latitude becomes a polar angle from the north pole, so latitude
        // 90 gives 0 and latitude 0 gives 90 degrees.
        longitude = longitude * (-1);
        latitude = 90 - latitude;
        latitude *= Mathf.Deg2Rad;
        longitude *= Mathf.Deg2Rad;
        Debug.Log("(" + latitude + "," + longitude + ")");
        if (longitude > Mathf.PI || longitude < -Mathf.PI)
        {
            longitude = 0;
            Debug.Log("long = 0");
        }
        if (latitude > Mathf.PI || latitude < 0)
        {
            latitude = Mathf.PI / 2;
            Debug.Log("lat = 0");
        }
        float x = radius * Mathf.Sin(latitude) * Mathf.Cos(longitude);
        float y = radius * Mathf.Sin(latitude) * Mathf.Sin(longitude);
        float z = -radius * Mathf.Cos(latitude);

        if (earthCamera != null)
        {
            from = transform.localRotation;
            // The look direction uses the axes in the order (y, z, x). For latitude 0 and
            // longitude 0 the polar angle is PI/2, giving x = radius and y ≈ z ≈ 0, so the object
            // looks along +z.
            to = Quaternion.LookRotation(new Vector3(y, z, x), Vector3.up);
            timer = 0f;
            if (instant)
            {
                from = to;
                transform.localRotation = to;
                // An instant move sets timer to the full duration, so the tween below has zero
                // length and Update lands on the target at once.
                timer = transitionDuration;
            }
            LeanTween.cancel(gameObject);
            // The tween runs from the current timer to transitionDuration over the remaining time,
            // after any earlier tween on this object is cancelled.
            LeanTween.value(gameObject, OnLTUpdate, timer, transitionDuration, transitionDuration - timer);
        }
    }

    void OnLTUpdate(float update)
    {
        timer = update;
    }

    public void OnDrag(PointerEventData data)
    {
        transform.Rotate(data.delta.x, data.delta.y, 0);
        Debug.Log("drag");
    }

    private void Update()
    {
        transform.localRotation = Quaternion.Slerp(from, to, timer / transitionDuration);
        if (redTrail != null && yellowTrail != null)
        {
            if (timer < transitionDuration)
            {
                if (redTrail.activeInHierarchy)
                {
                    redTrail.SetActive(false);
                }
                if (yellowAnim != null)
                {
                    yellowAnim.enabled = false;
                }
            }
            else
            {
                if (!redTrail.activeInHierarchy)
                {
                    redTrail.SetActive(true);
                }
                if (yellowAnim != null)
                {
                    yellowAnim.enabled = true;
                }
            }
        }
    }
}

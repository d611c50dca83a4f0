/*
 * Seats a rider on the ground. Raycast casts down from the back and front wheel locators, and
 * ApplyAdjustments turns the entity forward along the line between the two hits, then moves it so
 * its back wheel rests on the surface.
 */
using UnityEngine;


public class RiderRaycastHelper : MonoBehaviour
{

    public Transform backWheelLocator;
    public Transform frontWheelLocator;
    public Transform shadowPlaneTransform;
    public LayerMask raycastLayerMask;
    public float raycastLength = 4f;

    public bool Raycast(out RaycastHit backRaycastHit, out RaycastHit frontRaycastHit, TrialBattleRoadEntity entity)
    {
        // Down is the entity's own down, so the rays follow its tilt; each ray starts half the
        // raycast length above its locator and spans the full length, so a length of 4 covers 2
        // above to 2 below.
        Vector3 normalizedUp = -entity._transform.up.normalized;
        float normalizedOffset = raycastLength * 0.5f;
        frontRaycastHit = default(RaycastHit);
        // && short-circuits: if the back ray misses, the front ray is not cast and frontRaycastHit
        // stays default; true only when both rays hit.
        if (Physics.Raycast(backWheelLocator.position - normalizedUp * normalizedOffset, normalizedUp, out backRaycastHit, raycastLength, raycastLayerMask.value) &&
            Physics.Raycast(frontWheelLocator.position - normalizedUp * normalizedOffset, normalizedUp, out frontRaycastHit, raycastLength, raycastLayerMask.value))
        {
            return true;
        }
        return false;
    }

    public void ApplyAdjustments(Vector3 backwheelHit, Vector3 frontwheelHit, TrialBattleRoadEntity entity)
    {
        Vector3 wheelsVector = (frontwheelHit - backwheelHit);
        // Setting forward rotates the entity, which moves the wheel locators, so the back wheel is
        // cast again below instead of reusing backwheelHit.
        entity._transform.forward = wheelsVector;
        RaycastHit hit;
        Vector3 normalized = -entity._transform.up.normalized;
        float normalizedoffset = raycastLength * 0.5f;
        if (Physics.Raycast(backWheelLocator.position - normalized * normalizedoffset, normalized, out hit, raycastLength, raycastLayerMask.value))
        {
            // Moves the entity by the offset from the back wheel locator to the ground hit, plus
            // 0.05 upward to sit slightly above the surface.
            entity._transform.localPosition += hit.point - backWheelLocator.position + Vector3.up * 0.05f;
        }
    }

}

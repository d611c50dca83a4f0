/*
 * Estimates a Bezier spline's arc length by stepping its parameter t by amounts set from the
 * curve's speed, summing chord lengths, and saving the t reached after each dStepForResult of
 * distance into tStepEachDistanceStep. Test, run from the context menu, logs the spline's counts
 * and the length.
 */
using UnityEngine;

using System.Collections.Generic;
using System.Linq;

public class BezierSplineTest : MonoBehaviour {
    public BezierSpline bezierSpline;
    public float[] tStepEachDistanceStep;
    public float processedLength;
    public float dStepForProcessing = 0.001f;
    public float dStepForResult = 1f;
    public int iterationMax = 100;
    [ContextMenu("Test")]
    public void Test(){
        if(bezierSpline != null){
            Debug.Log("ControlPointCount : " + bezierSpline.ControlPointCount);
            Debug.Log("CurveCount : " + bezierSpline.CurveCount);
            processedLength = ProcessLength();
            Debug.Log("Length : " + processedLength);

            Debug.Log ("tStepEachDistanceStep.Count : " + tStepEachDistanceStep.Length);
        }
    }

    public float ProcessLength (){
        float t = 0;
        float resultingDistance = 0;

        float distanceStepCounter = 0;
        int iterationCounter = 0;

        float errorCounter = 0;

        List<float> resultList = new List<float>();
        resultList.Add(t);
        Vector3 positionA = bezierSpline.GetPoint(t);
        // Stops when t reaches 1 or after iterationMax steps; with the defaults of 100 steps of
        // 0.001, that covers about 0.1 units of length.
        while (t < 1 && iterationCounter < iterationMax) {

            iterationCounter++;
            Vector3 velocity = bezierSpline.GetVelocity (t);
            float magnitude = velocity.magnitude;
            // Dividing the wanted distance by the speed gives the t step that moves about that
            // far; a speed of 5 and a step of 0.001 give a t step of 0.0002.
            float deltaStepT = dStepForProcessing / magnitude;

            t += deltaStepT;
            Vector3 positionB = positionA;
            positionA = bezierSpline.GetPoint (t);
            float distance = (positionA - positionB).magnitude;

            // Sums how far each real chord differs from the intended step; the total is logged
            // below as an error measure.
            errorCounter += Mathf.Abs(distance - dStepForProcessing);

            resultingDistance += distance;

            distanceStepCounter += distance;

            if(distanceStepCounter >= dStepForResult){
                resultList.Add(t);
                distanceStepCounter -= dStepForResult;
            }
        }
        tStepEachDistanceStep = resultList.ToArray ();

        Debug.Log ("Error : " + errorCounter);
        Debug.Log ("Iteration counter : " + iterationCounter);
        Debug.Log ("Error / Iterations : " + (errorCounter/iterationCounter));
        return resultingDistance;
    }
}

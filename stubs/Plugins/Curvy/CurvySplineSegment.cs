// Stand-in for Curvy's CurvySplineSegment: a spline control point, holding the game's marker for it.
using UnityEngine;

public class CurvySplineSegment : MonoBehaviour
{
    public SplineControlPoint m_splineControlPoint;
}

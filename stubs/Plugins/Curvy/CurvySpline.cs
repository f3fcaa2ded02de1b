// Stand-in for Curvy's CurvySpline: the track spline, open or closed.
using UnityEngine;

public class CurvySpline : MonoBehaviour
{
    public bool Closed;
}

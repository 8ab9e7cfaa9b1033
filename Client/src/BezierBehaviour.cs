/*
 * Draws a green gizmo sphere of radius 0.1 at every waypoint position of the assigned bezier path.
 */
using UnityEngine;
using BelroRel.Unity;

public class BezierBehaviour : MonoBehaviour
{
    public BezierPath bezier;
    
    void OnDrawGizmos()
    {
        foreach (var wayPoint in bezier.wayPoints)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawSphere(wayPoint.position, .1f);
        }
    }
}

/*
 * Serializable holder for an array of Transform way points.
 */
using System;
using UnityEngine;

namespace BelroRel.Unity
{
    [Serializable]
    public class BezierPath
    {
        public Transform[] wayPoints;
    }
}

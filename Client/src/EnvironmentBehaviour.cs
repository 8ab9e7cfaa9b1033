/*
 * Holds an image and a border path for other scripts to read.
 */
using BelroRel.Unity;
using UnityEngine;
using UnityEngine.UI;

public class EnvironmentBehaviour : MonoBehaviour
{
    public Image image;
    public BezierPath borders;
}

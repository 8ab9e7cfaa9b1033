/*
 * Base for movement input sources: GetAxis reads a direction and SetAxis receives the final axis
 * to reflect.
 */
using UnityEngine;

public abstract class InputController : MonoBehaviour
{
    public abstract Vector3 GetAxis();
    public abstract void SetAxis(Vector3 axis);
}

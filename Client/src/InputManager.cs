/*
 * Chooses the frame's movement axis and stores it in the static axis. Keyboard or gamepad axes
 * win, clamped to length 1, so (1, 1) becomes about (0.71, 0.71); otherwise the controller's axis
 * is used. The result is always handed back to the controller.
 */
using UnityEngine;

public class InputManager : MonoBehaviour
{
    public InputController axisController;
    public static Vector3 axis;
    private Vector3 lastAxis;

    void Update()
    {
        // While dead, paused or in dialog, only the controller is zeroed; the static axis keeps
        // its last value.
        if (!Main.behaviour.worldBehaviour.playerBehaviour.alive || Main.behaviour.worldBehaviour.isPause || Main.behaviour.worldBehaviour.dialogMode)
        {
            axisController.SetAxis(Vector3.zero);
            return;
        }
        if (Input.GetAxis("Horizontal") != 0 || Input.GetAxis("Vertical") != 0)
        {
            var dir = new Vector3(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));
            axis = Vector3.ClampMagnitude(dir, 1.0f);

        }

        else if (axisController)
        {
            axis = axisController.GetAxis();
        }
        axisController.SetAxis(axis);
    }
}

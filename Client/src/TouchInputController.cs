/*
 * On-screen joystick. ContainsMouse reports the first touch inside rect, or else the mouse, in
 * screen pixels and remembers where the press began. GetAxis turns the press offset from the
 * controller into an axis of length up to 1 and lets it fade out when the press leaves the rect.
 * SetAxis moves the cursor and, if enabled, re-centres the controller on the press start. The
 * value -Vector3.up, a point below the screen, means no press throughout.
 */
using UnityEngine;
using UnityEngine.UI;

public class TouchInputController : InputController
{
    public RectTransform area;
    public RectTransform controller;
    public RectTransform cursorPivot;
    public RectTransform cursor;
    public CanvasScaler scaler;
    public Canvas canvas;
    public float radius = 1.0f;
    private Vector3 lastValue = Vector3.zero;
    public float distance;
    private Vector3 pressPosition = -Vector3.up;
    private float decreaseFactor = 3;
    public Vector3 pos2;
    public Rect rect;
    public Vector3 touchDown = -Vector3.up;
    private Vector3 startControllerPosition;
    private bool init;
    public bool follow;
    public bool moveController;

    private Vector3 ContainsMouse(Touch[] touches)
    {
        foreach (var touch in touches)
        {
            var v = Camera.main.ScreenToViewportPoint(touch.position);
            if (rect.Contains(v))
            {
                // touchDown is taken only on the first frame of a press inside the rect and is
                // kept until no press is found.
                if (touchDown == -Vector3.up)
                {
                    touchDown = touch.position;
                }
                return touch.position;
            }
        }
        {
            var v = Camera.main.ScreenToViewportPoint(Input.mousePosition);
            if (rect.Contains(v))
            {
                if (touchDown == -Vector3.up)
                {
                    touchDown = Input.mousePosition;
                }
                return Input.mousePosition;
            }
        }

        touchDown = -Vector3.up;
        return -Vector3.up;
    }

    public override Vector3 GetAxis()
    {
        var touches = Input.touches;
        // The controller's starting position is captured on the first call and restored on
        // release.
        if (!init)
        {
            init = true;
            startControllerPosition = controller.position;
        }
        if (Input.GetMouseButton(0))
        {
            pressPosition = ContainsMouse(touches);
            if (pressPosition != -Vector3.up)
            {
                if (cursor)
                {
                    var controllerPosition = controller.position;
                    controllerPosition.z = 0;


                    var dir = pressPosition - controllerPosition;
                    dir.z = 0;
                    // E.g. radius 100 with a press 150 px right of the controller gives dir (150,
                    // 0), clamped to (100, 0), so the value is (1, 0); 50 px up gives (0, 0.5).
                    var clamped = Vector3.ClampMagnitude(dir, radius);
                    var value = new Vector2(clamped.x / radius, clamped.y / radius);

                    lastValue = value;
                    return value;
                }
                else
                {
                    // Without a cursor, any press inside the rect yields (1, 1, 1).
                    return Vector3.one;
                }
            }
            else
            {
                if (lastValue.magnitude > 0.1f)
                {
                    // Fades by decreaseFactor per second; from length 1 it falls below 0.1 after
                    // about 0.3 s, and zero is returned from then on.
                    lastValue -= (lastValue.normalized*decreaseFactor*Time.deltaTime);
                    return lastValue;
                }

                return Vector3.zero;
            }
        }
        else
        {
            // Releasing does not clear lastValue, so a later press outside the rect fades from it.
            if (moveController)
            {
                touchDown = -Vector3.up;
                controller.position = startControllerPosition;
            }
            return Vector3.zero;
        }
    }

    public override void SetAxis(Vector3 axis)
    {
        if (cursor)
        {
            // In follow mode with no keyboard input, the cursor sits at the raw press point
            // instead of the clamped offset.
            if (follow && Input.GetAxis("Horizontal") == 0 && Input.GetAxis("Vertical") == 0)
            {
                cursor.position = pressPosition;
            }
            else
            {
                cursor.localPosition = axis*radius;
            }
        }
        if (moveController)
        {
            if (touchDown != -Vector3.up)
            {
                // Moving the controller to the press start makes later offsets in GetAxis measured
                // from where the touch began.
                controller.position = touchDown;
            }
            
        }
    }

    void OnDrawGizmosSelected()
    {
    }
}

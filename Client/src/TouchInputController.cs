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
    /// <summary>
    /// -Vector3.up (0,-1,0) means no press; a real press at exactly that screen point reads as
    /// none.
    /// </summary>
    private Vector3 mp = -Vector3.up;
    private float decreaseFactor = 3;
    public Vector3 pos2;
    public Rect rect;
    public Vector3 touchDown = -Vector3.up;
    private Vector3 startControllerPosition;
    private bool init;
    public bool follow;
    public bool moveController;

    /// <summary>
    /// Returns the first touch, or else the mouse, inside rect in viewport space, recording the
    /// first such point as touchDown.
    /// </summary>
    private Vector3 ContainsMouse(Touch[] pos)
    {
        foreach (var p in pos)
        {
            var v = Camera.main.ScreenToViewportPoint(p.position);
            if (rect.Contains(v))
            {
                if (touchDown == -Vector3.up)
                {
                    touchDown = p.position;
                }
                return p.position;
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
        var pos = Input.touches;
        // Stores the joystick's start position on the first call so it can return there on
        // release.
        if (!init)
        {
            init = true;
            startControllerPosition = controller.position;
        }
        if (Input.GetMouseButton(0))
        {
            mp = ContainsMouse(pos);
            if (mp != -Vector3.up)
            {
                if (cursor)
                {
                    var cpos = controller.position;
                    cpos.z = 0;


                    var dir = mp - cpos;
                    dir.z = 0;
                    var r = radius;
                    // Offsets past radius are clamped, then divided by radius to give each axis in
                    // -1..1; with radius 100, an offset of 50,0 gives 0.5,0.
                    var dir2 = Vector3.ClampMagnitude(dir, r);
                    var dirv2 = new Vector2(dir2.x / r, dir2.y / r);
                    var v = dir2 + cpos;

                    lastValue = dirv2;
                    return dirv2;
                }
                else
                {
                    return Vector3.one;
                }
            }
            else
            {
                // When the press leaves the area, the last value shrinks by 3 per second until its
                // length is 0.1 or less, then snaps to zero.
                if (lastValue.magnitude > 0.1f)
                {
                    lastValue -= (lastValue.normalized*decreaseFactor*Time.deltaTime);
                    if (cursor)
                    {
                        var r = radius;
                        var dir2 = new Vector2(lastValue.x*r, lastValue.y*r);
                    }
                    return lastValue;
                }

                return Vector3.zero;
            }
        }
        else
        {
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
            // In follow mode the cursor jumps to the raw press point, even when that is the
            // no-press marker.
            if (follow && Input.GetAxis("Horizontal") == 0 && Input.GetAxis("Vertical") == 0)
            {
                cursor.position = mp;
            }
            else
            {
                var r = radius;
                cursor.localPosition = axis*r;
            }
        }
        if (moveController)
        {
            // Moves the joystick under the first press point of the current press.
            if (touchDown != -Vector3.up)
            {
                controller.position = touchDown;
            }
            
        }
    }

    void OnDrawGizmosSelected()
    {
    }
}

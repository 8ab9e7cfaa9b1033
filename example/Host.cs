// The engine's part that the host plays: frames, typed input, clicks, and the screen as text.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Game time passes only through Wait and Click, each running fixed Step frames; keys and touch
/// only set input for the frames that follow.
/// </summary>
public static class Host
{
    public const float Step = 0.02f;

    /// <summary>Runs one command: click NAME, keys H V, touch X Y, touch off, wait S. Returns a complaint, or null.</summary>
    public static string Do(string line)
    {
        // A split count of 2 keeps everything after the first space as one argument, so a name
        // with spaces such as "Stage 1" reaches Click whole.
        var words = line.Trim().Split(' ', 2);
        var arg = words.Length > 1 ? words[1].Trim() : "";
        // Parsed with the invariant culture, so 0.5 reads the same under any locale; extra spaces
        // between numbers are skipped.
        float[] numbers() => arg.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(n => float.Parse(n, CultureInfo.InvariantCulture)).ToArray();
        switch (words[0])
        {
            case "click":
                return Click(arg) ? null : "no active button " + arg;
            case "keys":
                Input.axes["Horizontal"] = numbers()[0];
                Input.axes["Vertical"] = numbers()[1];
                return null;
            case "touch":
                // Any argument but "off" presses; the position changes only while pressed, so
                // touch off keeps the last one.
                Input.mouseDown = arg != "off";
                if (Input.mouseDown) Input.mousePosition = new Vector3(numbers()[0], numbers()[1]);
                return null;
            case "wait":
                Wait(numbers()[0]);
                return null;
            default:
                return "commands: click NAME, keys H V, touch X Y, touch off, wait S";
        }
    }

    public static void Wait(float seconds)
    {
        // The frame count is rounded to even: wait 1 runs 50 frames, while wait 0.01 gives 0.5 and
        // runs none.
        for (int i = 0; i < Math.Round(seconds / Step); i++)
            Engine.Frame(Step);
    }

    /// <summary>Clicks the first active, interactable button named NAME or captioned NAME, within a frame.</summary>
    public static bool Click(string name)
    {
        // Objects also yields inactive objects, so activeInHierarchy drops everything under a
        // hidden parent, such as the prefabs under Assets.
        var button = Engine.Objects().Where(g => g.activeInHierarchy).Select(g => g.GetComponent<Button>())
            .FirstOrDefault(b => b && b.interactable && (b.name == name || Caption(b.transform) == name));
        if (!button) return false;
        try
        {
            // A throwing listener is logged, and the click still counts and runs its frame.
            button.onClick.Invoke();
        }
        catch (Exception e)
        {
            UnityEngine.Debug.Log(e);
        }
        // This frame lets newly shown objects Awake and queued destroys finish before the screen
        // is read.
        Engine.Frame(Step);
        return true;
    }

    static string Caption(Transform t)
    {
        // Only direct children are searched; a button without a Text child matches by its object
        // name alone.
        for (int i = 0; i < t.childCount; i++)
            if (t.GetChild(i).GetComponent<Text>() is Text text) return text.text;
        return null;
    }

    /// <summary>The active objects in hierarchy order with what each shows, then the sounds playing.</summary>
    public static string Screen()
    {
        var screen = new StringBuilder();
        foreach (var go in Engine.Objects().Where(g => g.activeInHierarchy && !g.GetComponent<AudioSource>()))
        {
            int depth = 0;
            for (var p = go.transform.parent; p; p = p.parent) depth++;
            screen.Append(' ', depth * 2).Append(go.name);
            if (go.GetComponent<Text>() is Text text) screen.Append($" \"{text.text}\"");
            if (go.GetComponent<Image>()?.sprite is Sprite image) screen.Append(" [" + image.name + "]");
            if (go.GetComponent<SpriteRenderer>()?.sprite is Sprite sprite) screen.Append(" [" + sprite.name + "]");
            if (go.GetComponent<Button>() is Button button) screen.Append(button.interactable ? " (button)" : " (button, disabled)");
            if (go.GetComponent<Animator>() is Animator animator && animator.GetBool("Collide")) screen.Append(" bending");
            if (go.GetComponent<Collider2D>()) screen.Append(" at " + go.transform.position);
            // Tilt is printed only above one degree; only the x scale is shown below.
            if (Vector3.Angle(Vector3.up, go.transform.up) > 1) screen.Append($" turned {Vector3.Angle(Vector3.up, go.transform.up):0}°");
            if (go.transform.localScale != Vector3.one) screen.Append($" scale {go.transform.localScale.x:0.00}");
            screen.AppendLine();
        }
        var playing = Engine.Objects().Select(g => g.GetComponent<AudioSource>()).Where(a => a && a.isPlaying).Select(a => a.name);
        screen.AppendLine("playing: " + string.Join(", ", playing) + (AudioListener.pause ? " (sound off)" : ""));
        return screen.ToString();
    }
}

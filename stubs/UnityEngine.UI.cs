// Stand-in for the Unity engine's UI and events (not the engine itself): the members that the game's
// scripts call. Nothing is drawn; the host shows what these hold.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void Invoke()
        {
            foreach (var call in listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : Events.UnityEvent { }

        public bool interactable = true;

        // A property, so that a clone gets its own listeners.
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    public class Text : MonoBehaviour
    {
        public string text;
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class ScrollRect : MonoBehaviour { }

    public class CanvasScaler : MonoBehaviour { }
}

namespace UnityEngine
{
    public class Canvas : Behaviour { }
}

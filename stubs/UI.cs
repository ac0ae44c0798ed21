// Stand-in for Unity's uGUI (UnityEngine.UI: Image, Button; UnityEngine: CanvasGroup, RectTransform;
// UnityEngine.Events: UnityEvent) and TextMeshPro (TMPro.TextMeshProUGUI): the state the renderer
// stand-in prints, and button clicks handed in by the host.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RectTransform : Transform { }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (UnityAction call in listeners.ToArray()) call(); }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Button : Behaviour
    {
        public Events.UnityEvent onClick { get; } = new Events.UnityEvent();
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text = "";
        public UnityEngine.Color color = UnityEngine.Color.white;

        public float alpha { get => color.a; set => color.a = value; }
    }
}

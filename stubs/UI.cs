// Stand-in for Unity's UI packages (UnityEngine.UI, TextMeshPro, EventSystems), not the packages: plain components
// that hold what the scripts set; nothing is drawn.
namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public float fillAmount = 1f;
        public Color color = Color.white;
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text = "";
    }

    public class TMP_InputField : UnityEngine.Behaviour
    {
        public string text = "";
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem
    {
        public static EventSystem current { get; } = new EventSystem();
        // Set by the host: whether the pointer is over the interface.
        public bool pointerOverUI;
        public bool IsPointerOverGameObject() => pointerOverUI;
    }
}

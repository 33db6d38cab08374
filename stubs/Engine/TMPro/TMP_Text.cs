// Stand-in for TextMeshPro's text components (TMPro): a text and its colour. Written from the project's callers.
using UnityEngine;

namespace TMPro
{
    public abstract class TMP_Text : MonoBehaviour
    {
        public string text = "";
        public Color color = Color.white;
    }

    // Text in the world (name tags, portal labels).
    public class TextMeshPro : TMP_Text
    {
    }

    // Text on a canvas.
    public class TextMeshProUGUI : TMP_Text
    {
    }
}

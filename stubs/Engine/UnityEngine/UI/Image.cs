// Stand-in for UnityEngine.UI (Unity uGUI): Graphic and Image as state holders on world-space canvases. Written from the project's callers.
namespace UnityEngine.UI;

public class Graphic : Behaviour
{
    public Color color { get; set; } = Color.white;
}

public class Image : Graphic
{
    [SerializeField]
    float fill = 1;

    public Sprite sprite { get; set; }

    public float fillAmount
    {
        get => fill;
        set => fill = Mathf.Clamp01(value);
    }
}

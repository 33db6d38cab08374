// Stand-in for UnityEngine.Rendering.Universal.Light2D (URP 2D): light settings kept, nothing lit. Written from the project's callers.
namespace UnityEngine.Rendering.Universal;

public class Light2D : Behaviour
{
    public Color color { get; set; } = Color.white;
    public float intensity { get; set; } = 1;
    public float pointLightOuterRadius { get; set; } = 1;
    public float pointLightInnerRadius { get; set; }
}

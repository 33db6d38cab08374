// Stand-in for Unity's renderers, camera, canvas, animator and audio (Unity): state holders, nothing drawn or heard. Written from the project's callers.
using System.Collections.Generic;

namespace UnityEngine;

public enum SpriteDrawMode
{
    Simple,
    Sliced,
    Tiled
}

public class Renderer : Component
{
    public bool enabled { get; set; } = true;
    public int sortingOrder { get; set; }
}

public class SpriteRenderer : Renderer
{
    [SerializeField]
    Sprite spriteField;

    public Color color { get; set; } = Color.white;
    public bool flipX { get; set; }
    public SpriteDrawMode drawMode { get; set; }
    public Vector2 size { get; set; } = Vector2.one;

    // In Simple mode the size follows the sprite.
    public Sprite sprite
    {
        get => spriteField;
        set
        {
            spriteField = value;
            if (value != null && drawMode == SpriteDrawMode.Simple)
            {
                size = value.bounds.size;
            }
        }
    }
}

public class TrailRenderer : Renderer
{
    public bool emitting { get; set; } = true;
}

public class Camera : Behaviour
{
    public float orthographicSize { get; set; } = 5;

    // The first enabled camera tagged "MainCamera".
    public static Camera main => FindAll<Camera>().Find(c => c.enabled && c.CompareTag("MainCamera"));

    // Orthographic: screen pixels (origin bottom left) to world units around the camera.
    public Vector3 ScreenToWorldPoint(Vector3 p)
    {
        float unitsPerPixel = orthographicSize * 2 / Screen.height;
        Vector3 c = transform.position;
        return new Vector3(c.x + (p.x - Screen.width / 2f) * unitsPerPixel, c.y + (p.y - Screen.height / 2f) * unitsPerPixel, c.z + p.z);
    }
}

public class Canvas : Behaviour
{
}

// Records what the game asks of the animation state machine.
public class Animator : Behaviour
{
    readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

    public readonly List<string> triggers = new List<string>();
    public string currentState { get; private set; }

    public void SetTrigger(string name) => triggers.Add(name);
    public void SetBool(string name, bool value) => bools[name] = value;
    public bool GetBool(string name) => bools.TryGetValue(name, out bool v) && v;
    public void Play(string stateName) => currentState = stateName;
}

// Silent audio: keeps what was played.
public class AudioSource : Behaviour
{
    double playingUntil;

    public AudioClip clip { get; set; }
    public float pitch { get; set; } = 1;
    public AudioClip lastPlayed { get; private set; }
    public bool isPlaying => Time.now < playingUntil;

    public void Play()
    {
        lastPlayed = clip;
        playingUntil = Time.now + (clip != null ? clip.length : 0);
    }

    public void Stop() => playingUntil = 0;
    public void PlayOneShot(AudioClip c, float volumeScale = 1) => lastPlayed = c;

    public static void PlayClipAtPoint(AudioClip c, Vector3 position, float volume = 1)
    {
    }
}

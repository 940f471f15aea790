// Stand-in for the Unity engine: built-in components and assets. Nothing is rendered, played or simulated:
// each records what it is asked (Animation.lastPlayed, ParticleSystem.isPlaying, AudioSource.lastClip, ...).
// Fields marked [NonSerialized] are runtime state that Instantiate does not copy.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public enum PlayMode
{
    StopSameLayer = 0,
    StopAll = 4
}

public sealed class Animation : Behaviour
{
    [NonSerialized] private string playing;
    [NonSerialized] private string last;

    /// <summary>Host/test addition: the name of the last clip played ("default" for Play()).</summary>
    public string lastPlayed { get { return last; } }

    public bool isPlaying { get { return playing != null; } }

    public bool Play()
    {
        return Play("default");
    }

    /// <summary>
    /// Always answers true, and the clip never ends by itself, so isPlaying stays true until Stop;
    /// Unity answers false for a clip it lacks and stops when the clip finishes.
    /// </summary>
    public bool Play(string animation)
    {
        playing = animation;
        last = animation;
        return true;
    }

    /// <summary>
    /// The mode is ignored here, so other playing clips are not stopped as Unity would.
    /// </summary>
    public bool Play(string animation, PlayMode mode)
    {
        return Play(animation);
    }

    public void Stop()
    {
        playing = null;
    }

    public void Stop(string name)
    {
        if (playing == name)
            playing = null;
    }

    public bool IsPlaying(string name)
    {
        return playing == name;
    }
}

public sealed class ParticleSystem : Component
{
    [NonSerialized] private bool playingFlag;
    [NonSerialized] private int plays;

    public bool isPlaying { get { return playingFlag; } }

    /// <summary>Host/test addition: how many times Play was called.</summary>
    public int playCount { get { return plays; } }

    public void Play()
    {
        playingFlag = true;
        plays++;
    }

    public void Stop()
    {
        playingFlag = false;
    }
}

public sealed class AudioClip : Object
{
}

public sealed class AudioSource : Behaviour
{
    public float pitch = 1f;
    public float volume = 1f;
    public AudioClip clip;
    [NonSerialized] private AudioClip last;
    [NonSerialized] private int plays;

    /// <summary>Host/test addition: the last clip played.</summary>
    public AudioClip lastClip { get { return last; } }

    /// <summary>Host/test addition: how many sounds were played.</summary>
    public int playCount { get { return plays; } }

    public void PlayOneShot(AudioClip clip)
    {
        last = clip;
        plays++;
    }

    public void Play()
    {
        last = clip;
        plays++;
    }
}

public sealed class Camera : Behaviour
{
    public float fieldOfView = 60f;
    public bool orthographic;
}

public class Material : Object
{
    private readonly Dictionary<string, object> props = new Dictionary<string, object>();

    public Material()
    {
        name = "Material";
    }

    public Material(Material source)
    {
        name = source.name;
        props = new Dictionary<string, object>(source.props);
    }

    public Color color
    {
        get { return GetColor("_Color"); }
        set { SetColor("_Color", value); }
    }

    public float GetFloat(string name)
    {
        object v;
        return props.TryGetValue(name, out v) && v is float ? (float)v : 0f;
    }

    public void SetFloat(string name, float value)
    {
        props[name] = value;
    }

    public Color GetColor(string name)
    {
        object v;
        if (props.TryGetValue(name, out v) && v is Color)
            return (Color)v;
        return name == "_Color" ? Color.white : Color.clear;
    }

    public void SetColor(string name, Color value)
    {
        props[name] = value;
    }
}

public class Renderer : Component
{
    public bool enabled = true;
    private Material shared;
    [NonSerialized] private bool instanced;

    public Material sharedMaterial
    {
        get { return shared; }
        set
        {
            shared = value;
            instanced = false;
        }
    }

    // The renderer's own copy of its shared material, made on first access (as Unity does).
    public Material material
    {
        get
        {
            if (!instanced)
            {
                Material copy = shared != null ? new Material(shared) : new Material();
                copy.name = (shared != null ? shared.name : "Default-Material") + " (Instance)";
                shared = copy;
                instanced = true;
            }
            return shared;
        }
        set
        {
            shared = value;
            instanced = true;
        }
    }
}

public sealed class MeshRenderer : Renderer
{
}

public sealed class SpriteRenderer : Renderer
{
    public Sprite sprite;
    public Color color = Color.white;
}

public sealed class TrailRenderer : Renderer
{
    public Color startColor = Color.white;
    public Color endColor = Color.white;
    public float time = 5f;
    public bool emitting = true;

    /// <summary>
    /// The body is empty here, while Unity removes all points of the trail.
    /// </summary>
    public void Clear()
    {
    }
}

public class Texture : Object
{
    public virtual int width { get; set; }
    public virtual int height { get; set; }
}

public enum TextureFormat
{
    Alpha8 = 1,
    RGB24 = 3,
    RGBA32 = 4,
    ARGB32 = 5
}

public sealed class Texture2D : Texture
{
    public Texture2D(int width, int height)
    {
        this.width = width;
        this.height = height;
    }

    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height)
    {
    }

    /// <summary>Host/test addition: the bytes given to LoadImage.</summary>
    public byte[] loadedBytes { get; private set; }

    // Records the bytes; a PNG's size is read from its header.
    public bool LoadImage(byte[] data)
    {
        loadedBytes = data;
        if (data == null || data.Length == 0)
            return false;
        if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
        {
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
        }
        // Any other non-empty bytes give true with the size unchanged, while Unity also decodes
        // JPG and answers false for data it cannot read.
        return true;
    }
}

public sealed class Sprite : Object
{
    public Texture2D texture { get; private set; }
    public Rect rect { get; private set; }
    public Vector2 pivot { get; private set; }

    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
    {
        // As the engine: a rect outside the texture makes no sprite.
        if (rect.x < 0 || rect.y < 0 || rect.x + rect.width > texture.width || rect.y + rect.height > texture.height)
            throw new ArgumentException("Could not create sprite (" + rect.x + ", " + rect.y + ", " + rect.width + ", " + rect.height + ") from a " + texture.width + "x" + texture.height + " texture.");
        Sprite sprite = new Sprite();
        sprite.texture = texture;
        sprite.rect = rect;
        sprite.pivot = pivot;
        return sprite;
    }
}

public enum ForceMode
{
    Force = 0,
    Acceleration = 5,
    Impulse = 1,
    VelocityChange = 2
}

public sealed class Rigidbody : Component
{
    public bool useGravity = true;
    public bool isKinematic;
    public Vector3 velocity;
    public Vector3 angularVelocity;

    /// <summary>Host/test addition: the last force and torque asked for (nothing is simulated).</summary>
    [NonSerialized] public Vector3 lastForce;
    [NonSerialized] public Vector3 lastTorque;

    public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
    {
        lastForce = force;
    }

    public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
    {
        lastTorque = torque;
    }
}

public class Collider : Component
{
    public bool enabled = true;
    public bool isTrigger;

    /// <summary>
    /// Built from the transform's position and lossyScale only, ignoring center, size and radius,
    /// while Unity bounds the collider's actual shape.
    /// </summary>
    public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
}

public sealed class BoxCollider : Collider
{
    public Vector3 center;
    public Vector3 size = Vector3.one;
}

public sealed class SphereCollider : Collider
{
    public Vector3 center;
    public float radius = 0.5f;
}

public sealed class MeshCollider : Collider
{
}

public sealed class TextMesh : Component
{
    public string text = "";
    public Color color = Color.white;
}

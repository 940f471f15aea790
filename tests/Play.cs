using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A player for the tests: runs the example's commands on a device (PlayerPrefs) that starts empty,
/// keeps what the run prints, fails on a bad line or a script's exception, and can hold the finger
/// and steer the pole toward the platform ahead as a player would.
/// </summary>
public class Play
{
    public Host host = new Host();
    public StringWriter output = new StringWriter();
    private float fingerX;

    public Scene scene { get { return host.scene; } }

    /// <summary>
    /// A new install, or a relaunch on the same device when relaunch is true; commands run before the
    /// game starts (set, pref, seed) and then the game starts.
    /// </summary>
    public Play(bool relaunch = false, params string[] commands)
    {
        Console.SetOut(output);
        if (!relaunch)
            NewInstall();
        Run(commands);
        Run("wait 0.1");
    }

    /// <summary>
    /// An empty device, and the stand-ins as a new run finds them.
    /// </summary>
    public static void NewInstall()
    {
        PlayerPrefs.DeleteAll();
        Billing.AnswerPaid(false);
        MoPubAndroid.noFill = false;
        MoPubAndroid.failToPlay = false;
        Environment.SetEnvironmentVariable("REMOTE_CONFIG", null);
        Environment.SetEnvironmentVariable("MOPUB_CLICK", null);
    }

    public Play(params string[] commands) : this(false, commands)
    {
    }

    public void Run(params string[] lines)
    {
        foreach (string line in lines)
        {
            int start = output.GetStringBuilder().Length;
            host.Run(line);
            string printed = output.ToString().Substring(start);
            Assert.DoesNotContain("bad line", printed);
            Assert.Empty(Engine.Exceptions);
        }
    }

    public string Printed { get { return output.ToString(); } }

    /// <summary>
    /// How many times the run has printed the text.
    /// </summary>
    public int Count(string printed)
    {
        return Printed.Split(printed).Length - 1;
    }

    /// <summary>
    /// Whether an object of that name is active in the scene.
    /// </summary>
    public static bool Shown(string name)
    {
        return Array.Exists(UnityEngine.Object.FindObjectsOfType<GameObject>(), o => o.name == name);
    }

    /// <summary>
    /// With the finger held at the middle, four quick drags turn the pole well away from the platform
    /// ahead, so the ball misses it.
    /// </summary>
    public void TurnPoleAway()
    {
        Run("move 0.6", "move 0.7", "move 0.8", "move 0.9");
    }

    /// <summary>
    /// Presses start and holds the finger down in the middle of the screen.
    /// </summary>
    public void StartRound()
    {
        Run("click MenuController.OnStartButton", "press 0.5");
        fingerX = 0.5f;
    }

    /// <summary>
    /// Keeps the finger down for the given time and drags it so that the platform ahead comes under
    /// the ball (at 270 degrees), while it is still a step away.
    /// </summary>
    public void Steer(float seconds)
    {
        for (int frame = 0; frame < seconds * 60; frame++)
        {
            PlatformController ahead = Ahead();
            float error = ahead == null || ahead.GetZPos() < 1f ? 0 : Mathf.Repeat(WorldAngle(ahead) - 90f, 360f) - 180f;
            if (Mathf.Abs(error) < 3f)
            {
                Run("wait " + (1f / 60f).ToString(System.Globalization.CultureInfo.InvariantCulture));
                continue;
            }
            // Dragging right by a fraction f of the screen turns the pole by f * 180 degrees.
            float drag = Mathf.Clamp(-error / 180f, -0.1f, 0.1f) * (scene.app.controlsInverted ? -1 : 1);
            if (fingerX + drag < 0.05f || fingerX + drag > 0.95f)
            {
                Run("release", "press 0.5");
                fingerX = 0.5f;
            }
            fingerX += drag;
            Run("move " + fingerX.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
    }

    /// <summary>
    /// The first platform in front of the ball.
    /// </summary>
    public PlatformController Ahead()
    {
        float ballZ = scene.player.transform.position.z;
        foreach (PlatformController platform in scene.game.GetSpawnedPlatforms())
        {
            if (platform.GetZPos() > ballZ + 0.01f)
                return platform;
        }
        return null;
    }

    public static float WorldAngle(PlatformController platform)
    {
        Vector3 pos = platform.GetPos();
        return Mathf.Repeat(Mathf.Atan2(pos.y, pos.x) * Mathf.Rad2Deg, 360f);
    }

    public string Text(string objectName)
    {
        foreach (UnityEngine.UI.Text text in UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>())
        {
            if (text.name == objectName)
                return text.text;
        }
        return null;
    }
}

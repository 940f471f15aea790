using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The small parts the scene holds: camera shake, ad timer, URL button, the background loaded
/// from a URL, the death zone.
/// </summary>
public class PartsTests
{
    private const string FreePlay = "set AppController.LEVELING_ENABLED false";
    private const string LevelOne = "pref LeveledChallengeNumber 1";

    /// <summary>
    /// A death shakes the camera for a few frames, then it is back exactly on its pose.
    /// </summary>
    [Fact]
    public void CameraShakeEndsBackOnItsPose()
    {
        Play play = new Play("seed 3", FreePlay, LevelOne, "wait 0.5");
        Transform rig = play.scene.cameraRig.transform;
        Vector3 position = rig.position;
        Quaternion rotation = rig.rotation;
        play.StartRound();
        play.Run("move 0.7", "move 0.9");
        bool shaken = false;
        for (int frame = 0; frame < 90; frame++)
        {
            play.Run("wait 0.0167");
            shaken |= rig.position != position;
        }
        Assert.True(shaken);
        Assert.Equal(position, rig.position);
        Assert.Equal(rotation, rig.rotation);
    }

    /// <summary>
    /// The ad timer counts a second at a time only while the round is in play: not on the home screen,
    /// not while the ball waits on a platform for the finger.
    /// </summary>
    [Fact]
    public void AdTimerCountsOnlyDuringPlay()
    {
        Play play = new Play("seed 3", FreePlay, LevelOne, "wait 3");
        Assert.Equal(0f, TimerManager.Instance.AdTimer);
        play.StartRound();
        play.Steer(3.05f);
        Assert.Equal(3f, TimerManager.Instance.AdTimer);
        play.Run("release", "wait 3");
        Assert.Equal(3f, TimerManager.Instance.AdTimer);
    }

    /// <summary>
    /// The URL button opens the text of its label, without the spaces around it; once a click, also
    /// after its settings were hidden for a challenge and shown again.
    /// </summary>
    [Fact]
    public void UrlButtonOpensItsLabelTrimmed()
    {
        Play play = new Play(FreePlay, LevelOne);
        play.Run("click URLButton");
        Assert.Contains("OpenURL http://studio.example/games" + Environment.NewLine, play.Printed);

        play.Run("click ChallengesController.OnChallengeButton", "click ChallengesController.OnLevelButton 1", "wait 1",
            "click ChallengesController.OnLevelMenuCancelButton", "wait 1", "click URLButton");
        Assert.Equal(2, play.Count("OpenURL http://studio.example/games"));
    }

    /// <summary>
    /// The marketing switch shows the background, and LoadBackground fills it with the image that the
    /// URL field names (a file URL here), as a sprite of the image's size.
    /// </summary>
    [Fact]
    public void BackgroundLoadsFromAFileUrl()
    {
        string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "background.png");
        byte[] png = Png(64, 48);
        File.WriteAllBytes(path, png);
        Play play = new Play();
        play.Run("type BackgroundUrl " + new Uri(path).AbsoluteUri, "click GameController.OnBackgroundEnabled true",
            "click GameController.LoadBackground", "wait 0.1");

        Sprite sprite = UnityEngine.Object.FindObjectOfType<SpriteRenderer>().sprite;
        Assert.Equal(png, sprite.texture.loadedBytes);
        Assert.Equal(new Rect(0, 0, 64, 48), sprite.rect);
        Assert.Contains(new Uri(path).AbsoluteUri + " -> " + png.Length + " bytes", play.Printed);

        // A missing file: its error is printed, the background stays empty and the game goes on.
        play.Run("type BackgroundUrl " + new Uri(path + ".missing").AbsoluteUri, "click GameController.LoadBackground",
            "wait 0.1");
        Assert.Contains("Cannot open file: " + path + ".missing", play.Printed);
        Assert.Empty(UnityEngine.Object.FindObjectOfType<SpriteRenderer>().sprite.texture.loadedBytes);
    }

    /// <summary>
    /// A platform whose sector enters the death zone is recycled and leaves the row; the round goes on.
    /// </summary>
    [Fact]
    public void DeathZoneRecyclesThePlatformThatEntersIt()
    {
        Play play = new Play("seed 3", FreePlay, LevelOne, "wait 0.5");
        play.StartRound();
        play.Steer(2f);
        List<PlatformController> row = play.scene.game.GetSpawnedPlatforms();
        PlatformController back = row[0];
        int count = row.Count;
        Engine.Trigger(play.scene.deathZone.gameObject, back.GetComponentInChildren<MeshCollider>());
        Assert.False(back.gameObject.activeSelf);
        Assert.DoesNotContain(back, row);
        Assert.Equal(count - 1, row.Count);

        string score = play.Text("ScoreText");
        play.Steer(1f);
        Assert.NotEqual(score, play.Text("ScoreText"));
    }

    /// <summary>
    /// A black RGB PNG of the given size.
    /// </summary>
    private static byte[] Png(int width, int height)
    {
        MemoryStream pixels = new MemoryStream();
        using (ZLibStream zlib = new ZLibStream(pixels, CompressionLevel.Optimal, true))
            zlib.Write(new byte[height * (1 + width * 3)]);
        byte[] header = new byte[13];
        BinaryPrimitives.WriteInt32BigEndian(header, width);
        BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
        header[8] = 8;
        header[9] = 2;

        MemoryStream png = new MemoryStream();
        png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
        Chunk(png, "IHDR", header);
        Chunk(png, "IDAT", pixels.ToArray());
        Chunk(png, "IEND", new byte[0]);
        return png.ToArray();
    }

    private static void Chunk(MemoryStream png, string type, byte[] data)
    {
        byte[] body = new byte[4 + data.Length];
        Encoding.ASCII.GetBytes(type).CopyTo(body, 0);
        data.CopyTo(body, 4);
        uint crc = 0xFFFFFFFF;
        foreach (byte b in body)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++)
                crc = (crc >> 1) ^ (0xEDB88320 & (0 - (crc & 1)));
        }
        byte[] number = new byte[4];
        BinaryPrimitives.WriteInt32BigEndian(number, data.Length);
        png.Write(number);
        png.Write(body);
        BinaryPrimitives.WriteUInt32BigEndian(number, ~crc);
        png.Write(number);
    }
}

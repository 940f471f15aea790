using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game's scene, made in code as the engine would load it: every object and component that the
/// scripts reference, their inspector values and the prefabs. Art and sound are blank placeholders.
/// Launch() is a launch: the engine's world starts anew, the saved values (PlayerPrefs) stay.
/// </summary>
public class Scene
{
    public const float PoleRadius = 3f;

    public AppController app;
    public GameController game;
    public MenuController menu;
    public PlayerController player;
    public ChallengesController challenges;
    public ShopController shop;
    public AdController ads;
    public CameraRig cameraRig;
    public DeathZone deathZone;
    public Transform pole;
    public Material tubeMaterial;

    private Transform canvas;

    /// <summary>
    /// Makes the scene and loads it; inspectorSettings runs before the load, as values set in the
    /// editor would be.
    /// </summary>
    public static Scene Launch(Action<Scene> inspectorSettings = null)
    {
        Engine.Reset();
        Engine.BeginLoad();
        Scene scene = new Scene();
        scene.Make();
        if (inspectorSettings != null)
            inspectorSettings(scene);
        Engine.EndLoad();
        return scene;
    }

    private void Make()
    {
        app = Build.Add<AppController>("App", null);
        game = Build.Add<GameController>("Game", null);
        menu = Build.Add<MenuController>("Menu", null);
        player = Build.Add<PlayerController>("Player", null);
        canvas = Build.Node("Canvas", null, true).transform;
        challenges = ChallengesPanel.Build(canvas, app, game, menu, out tubeMaterial);
        shop = ShopPanel.Build(canvas, app, game, menu);
        pole = Build.Node("Pole", null).transform;

        Build.Set(app, "gameController", game, "menuController", menu, "challengesController", challenges);

        MakeServices();
        MakeCamera();
        MakePlayer();
        MakeGame();
        MakeMenu();
    }

    private void MakeServices()
    {
        ads = Build.Add<AdController>("Ads", null);
        Build.Add<TimerManager>("Timer", null);
        Build.Add<FirebaseController>("Firebase", null);
        TenjinController tenjin = Build.Add<TenjinController>("Tenjin", null);
        Build.Set(tenjin, "APIKEY_IOS", "YOUR_TENJIN_API_KEY", "APIKEY_GOOGLE", "YOUR_TENJIN_API_KEY");

        // The consent toggle of the settings panel, and the manager that answers its state.
        ToggleButton toggle = Build.Add<ToggleButton>("ConsentToggle", canvas, true);
        toggle.btnToggle = Ui<Button>("ConsentButton", toggle.transform);
        toggle.btnToggle.gameObject.AddComponent<Image>();
        toggle.imgToggleOn = Build.Placeholder("toggle-on");
        toggle.imgToggleOff = Build.Placeholder("toggle-off");
        toggle.prefName = "GDPRConsent";
        Build.Set(Build.Add<GDPRConsentManager>("GDPR", null), "consentToggle", toggle);

        Build.Set(Build.Add<AppVersion>("Version", canvas, true), "txtVersion", Ui<Text>("VersionText", canvas));
        Build.Add<LoadingSprite>("LoadingSprite", canvas, true);
    }

    private void MakeCamera()
    {
        cameraRig = Build.Add<CameraRig>("CameraRig", null);
        cameraRig.transform.localPosition = new Vector3(0, 0, -8);
        Build.Set(cameraRig, "cam", Build.Add<Camera>("Main Camera", cameraRig.transform), "transformToFollow", player.transform,
            "cameraZoomInPos", new Vector3(0, 0, 2), "panAnim", cameraRig.gameObject.AddComponent<Animation>());

        deathZone = Build.Add<DeathZone>("DeathZone", null);
        deathZone.transform.localPosition = new Vector3(0, 0, -20);
        deathZone.gameObject.AddComponent<BoxCollider>().isTrigger = true;
        Build.Set(deathZone, "gameController", game);
    }

    private void MakePlayer()
    {
        // The ball sits just above the platform at 270 degrees, right below the pole.
        player.transform.localPosition = new Vector3(0, -PoleRadius + 0.6f, 0);
        Transform ball = Build.Node("Ball", player.transform).transform;
        GameObject[] balls = new GameObject[18];
        for (int i = 0; i < balls.Length; i++)
        {
            balls[i] = Build.Node("ball" + i, ball);
            balls[i].AddComponent<MeshRenderer>().sharedMaterial = new Material();
            balls[i].SetActive(i == 0);
        }

        Build.Set(player, "appController", app, "gameController", game, "challengesController", challenges,
            "confettiParticles", new[] { Build.Add<ParticleSystem>("Confetti", player.transform) },
            "flavorStrings", new[] { "Nice!", "Great!", "Perfect!" },
            "jumpVelocity", 10f, "deathBounceScalar", 2f, "maxYVelBase", 10f, "maxMaxYVel", 20f, "yVelStep", 1f,
            "jumpDuration", 0.25f, "jumpHeight", 1.5f, "twirlDuration", 0.3f, "floatTwirlScalar", 2f,
            "ballAnim", player.gameObject.AddComponent<Animation>(), "ballTransform", ball,
            "visualTransform", balls[0].transform, "visualRenderer", balls[0].GetComponent<MeshRenderer>(),
            "ballBody", player.gameObject.AddComponent<Rigidbody>(), "trailRenderer", player.gameObject.AddComponent<TrailRenderer>(),
            "ballCollider", player.gameObject.AddComponent<SphereCollider>(),
            "bigBallCollider", Build.Add<SphereCollider>("BigCollider", player.transform),
            "playerSource", player.gameObject.AddComponent<AudioSource>(),
            "bounceSound", Clip("bounce"), "deathSound", Clip("death"), "starSound", Clip("star"),
            "spotSound", Clip("spot"), "shooterUpSound", Clip("shooter-up"), "balls", balls);
    }

    private void MakeGame()
    {
        GameObject view = Build.Node("UnlockView", null);
        view.AddComponent<Animation>();
        GameObject[] viewBalls = new GameObject[18];
        for (int i = 0; i < viewBalls.Length; i++)
        {
            viewBalls[i] = Build.Node("viewBall" + i, view.transform);
            viewBalls[i].SetActive(false);
        }
        GameObject unlockTextHolder = Build.Node("UnlockTextHolder", null);
        TextMesh unlockText = Build.Add<TextMesh>("UnlockText", unlockTextHolder.transform);
        unlockText.text = "New Ball!";
        unlockText.gameObject.AddComponent<Animation>();
        unlockTextHolder.SetActive(false);

        Animation[] tutorialAnim = { Build.Add<Animation>("TutorialSwipeLeft", canvas, true), Build.Add<Animation>("TutorialSwipeRight", canvas, true) };
        tutorialAnim[0].gameObject.SetActive(false);
        tutorialAnim[1].gameObject.SetActive(false);
        game.tutorialAnim = tutorialAnim;

        GameObject background = Build.Node("Background", null);
        background.AddComponent<SpriteRenderer>();
        background.SetActive(false);

        GameObject tube = Prefabs.Tube();
        tube.GetComponentInChildren<MeshRenderer>().sharedMaterial = tubeMaterial;

        Build.Set(game, "unlockViewBalls", viewBalls,
            "unlockViewParticles", new[] { Build.Add<ParticleSystem>("UnlockParticles", view.transform) },
            "unlockText", unlockText, "unlockSound", Clip("unlock"),
            "challengeOrderStrings", Repeat("0123456", 16),
            "fingerTransform", Build.Node("MarketingFinger", null).transform,
            "backgroundSprite", background.GetComponent<SpriteRenderer>(),
            "backgroundInput", Ui<InputField>("BackgroundUrl", canvas),
            "checkerParticles", new[] { Build.Add<ParticleSystem>("CheckerParticles", null) },
            "minPlatformScale", 1.6f, "platformScaleDownCount", 10,
            "startPlatformSpeed", 0.3f, "minPlatformSpeed", 0.18f, "platformSpeedDelta", 0.005f, "platformSpeedCount", 5,
            "maxAngleRange", 60f, "platformAngleRangeCount", 10, "shooterInterval", 20,
            "clipPlayer", game.gameObject.AddComponent<AudioSource>(), "popSound", Clip("pop"), "levelSound", Clip("level"),
            "platformPitchStep", 0.05f, "rotationDampening", 0.85f, "revolutionsToScreenWidths", 0.5f,
            "maxRotationSpeedInDegrees", 30f, "rotationVelocityScalar", 1f,
            "appController", app, "menuController", menu, "challengesController", challenges, "shopController", shop,
            "poleRotator", pole, "player", player, "cameraRig", cameraRig, "platformColorCount", 7,
            "ballPrefab", Prefabs.ShotBall(), "_prefabs", new[] { Prefabs.Platform() },
            "platformZSeparation", 3f, "initialPlatformCount", 8, "firstPlatZPos", 0f,
            "tubePrefab", tube, "tubeLength", 10f, "tubeSpeed", 0.05f, "tubeCount", 6);
    }

    private void MakeMenu()
    {
        Animation frost = Ui<Animation>("Frost", canvas);
        frost.gameObject.AddComponent<Image>();
        Animation infoFrost = Ui<Animation>("InfoFrost", canvas);
        infoFrost.gameObject.AddComponent<Image>();
        GameObject blackFrost = Ui<Animation>("BlackFrost", canvas).gameObject;
        blackFrost.SetActive(false);
        LoadingIcon loadingIcon = Ui<LoadingIcon>("LoadingIcon", canvas);
        Image loadingImage = loadingIcon.gameObject.AddComponent<Image>();
        loadingImage.enabled = false;
        Build.Set(loadingIcon, "icon", loadingImage);

        Animation settings = Ui<Animation>("Settings", canvas);
        Image settingsPanel = Ui<Image>("SettingsPanel", settings.transform);
        URLButton url = Build.Add<URLButton>("MoreGamesButton", settings.transform, true);
        Ui<Text>("MoreGamesLink", url.transform).text = " http://studio.example/games ";
        Slider progressSlider = Ui<Slider>("ProgressSlider", canvas);
        progressSlider.gameObject.SetActive(false);
        Slider levelSlider = Ui<Slider>("LevelProgressSlider", canvas);
        levelSlider.gameObject.SetActive(false);
        Text progressEndLeft = Ui<Text>("LevelNow", Ui<Image>("LevelNowSquare", levelSlider.transform).transform);
        Text progressEndRight = Ui<Text>("LevelNext", Ui<Image>("LevelNextSquare", levelSlider.transform).transform);
        Animation radialCircle = Ui<Animation>("RadialCircle", canvas);
        radialCircle.gameObject.SetActive(false);
        Button unlockUse = Ui<Button>("UnlockUseButton", Ui<Animation>("UnlockUse", canvas).transform);
        unlockUse.transform.parent.gameObject.SetActive(false);
        GameObject restartButtonObject = Ui<Image>("RestartButton", canvas).gameObject;
        restartButtonObject.SetActive(false);
        Animation continueText = Ui<Animation>("ContinueText", restartButtonObject.transform);
        continueText.gameObject.AddComponent<Text>();
        Image reviveImage = Ui<Image>("ReviveButton", canvas);
        reviveImage.gameObject.SetActive(false);
        GameObject fingerInstruction = Ui<Image>("FingerInstruction", canvas).gameObject;
        RectTransform sliderEnd = (RectTransform)Ui<Image>("SliderEnd", canvas).transform;
        sliderEnd.anchoredPosition = new Vector2(400, 0);

        Build.Set(menu, "settingsAnimation", settings, "loadingIcon", loadingIcon, "blackFrost", blackFrost,
            "colorOrderInputField", Ui<InputField>("ColorOrderInput", canvas), "tubeColorField", Ui<InputField>("TubeColorInput", canvas),
            "appController", app, "gameController", game, "challengesController", challenges, "shopController", shop,
            "infoFrostAnim", infoFrost, "infoAnim", Ui<Animation>("Info", canvas), "infoScroll", Ui<ScrollRect>("InfoScroll", canvas),
            "clipPlayer", menu.gameObject.AddComponent<AudioSource>(), "buttonSound", Clip("button"), "unlockSound", Clip("unlock"),
            "tapToRestartTextObject", Ui<Text>("TapToRestart", canvas).gameObject,
            "removeAdsButtonObject", Ui<Image>("RemoveAdsButton", canvas).gameObject,
            "leaderboardButtonObject", Ui<Image>("LeaderboardButton", canvas).gameObject,
            "controlsButtonObject", Ui<Image>("ControlsButton", canvas).gameObject,
            "leaderButtonHolder", Ui<Image>("LeaderButtonHolder", canvas).transform, "settingsHolder", settings.transform,
            "settingsPanel", settingsPanel, "settingsPanelAnim", settingsPanel.gameObject.AddComponent<Animation>(),
            "soundButtonImage", Ui<Image>("SoundButton", settings.transform), "soundButtonSprites", Sprites("sound-off", "sound-on"),
            "vibrateButtonImage", Ui<Image>("VibrateButton", settings.transform), "vibrateButtonSprites", Sprites("vibrate-off", "vibrate-on"),
            "controlsInvertedText", Ui<Text>("ControlsText", settings.transform), "controlsInvertedImage", Ui<Image>("ControlsImage", settings.transform),
            "starText", Ui<Text>("StarText", canvas), "titleText", Ui<Text>("TitleText", canvas, "TITLE"),
            "scoreText", Inactive(Ui<Text>("ScoreText", canvas, "0")), "bestText", Inactive(Ui<Text>("BestText", canvas)),
            "tutorialTitleText", Inactive(Ui<Text>("TutorialTitle", canvas, "Hold and swipe!")),
            "levelFailText", Inactive(Ui<Text>("LevelFailText", canvas)),
            "pointsScoredText", Inactive(Ui<Text>("PointsScored", canvas, "0")), "pointsGoalText", Ui<Text>("PointsGoal", canvas),
            "colorZoneText", Inactive(Ui<Text>("ColorZone", canvas)), "colorZoneColors", Colors(),
            "progressSlider", progressSlider,
            "sliderEndpoints", new[] { (RectTransform)Ui<Image>("SliderStart", canvas).transform, sliderEnd },
            "handleImage", Ui<Image>("SliderHandle", progressSlider.transform), "progressMask", Ui<Image>("ProgressMask", progressSlider.transform),
            "levelProgressSlider", levelSlider, "levelProgressEndpoints", new[] { progressEndLeft, progressEndRight },
            "radialCircleAnim", radialCircle, "radialCircleGreenImage", Ui<Image>("RadialGreen", radialCircle.transform),
            "radialCircleText", Ui<Text>("RadialText", radialCircle.transform), "unlockUseButton", unlockUse,
            "reviveImage", reviveImage, "reviveFill", Ui<Image>("ReviveFill", reviveImage.transform),
            "reviveAnim", Ui<Animation>("ReviveCount", reviveImage.transform), "reviveText", Ui<Text>("ReviveText", reviveImage.transform),
            "reviveFadeAnim", Ui<Animation>("ReviveFade", canvas), "continueTextAnim", continueText, "reviveDuration", 4.3f,
            "startButtonObject", Ui<Image>("StartButton", canvas).gameObject, "restartButtonObject", restartButtonObject,
            "restartText", Ui<Text>("RestartText", restartButtonObject.transform).gameObject,
            "restartButton", Ui<Image>("RestartButtonImage", restartButtonObject.transform).gameObject,
            "fingerInstruction", fingerInstruction, "fingerTransform", Ui<Image>("Finger", fingerInstruction.transform).transform,
            "challengeBannerTransform", Ui<Image>("ChallengeBanner", canvas).transform, "frostAnim", frost);
    }

    /// <summary>
    /// A UI object (RectTransform) with the component, and an Animation for the scripts that play
    /// one on it.
    /// </summary>
    private static T Ui<T>(string name, Transform parent, string text = null) where T : Component
    {
        GameObject obj = Build.Node(name, parent, true);
        T component = obj.GetComponent<T>() ?? obj.AddComponent<T>();
        if (obj.GetComponent<Animation>() == null)
            obj.AddComponent<Animation>();
        if (text != null)
            ((Text)(Component)component).text = text;
        return component;
    }

    private static T Inactive<T>(T component) where T : Component
    {
        component.gameObject.SetActive(false);
        return component;
    }

    private static Sprite[] Sprites(string off, string on)
    {
        return new[] { Build.Placeholder(off), Build.Placeholder(on) };
    }

    private static AudioClip Clip(string name)
    {
        AudioClip clip = new AudioClip();
        clip.name = name;
        return clip;
    }

    private static string[] Repeat(string value, int count)
    {
        string[] values = new string[count];
        for (int i = 0; i < count; i++)
            values[i] = value;
        return values;
    }

    /// <summary>
    /// Red, blue, yellow, pink, orange, teal, green: the ColorGameObject order, for the menu's colour
    /// zones and the platforms.
    /// </summary>
    public static Color[] Colors()
    {
        return new[]
        {
            new Color(1f, 0f, 0f), new Color(0f, 0f, 1f), new Color(1f, 1f, 0f), new Color(1f, 0.4f, 0.7f),
            new Color(1f, 0.5f, 0f), new Color(0f, 0.5f, 0.5f), new Color(0f, 1f, 0f)
        };
    }
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The scene's challenge part: the challenge button, the sliding panel with a button and a completed
/// mark per challenge, the level menu, and the tube material whose colour the challenges change.
/// </summary>
public static class ChallengesPanel
{
    private const int Count = 50;

    public static ChallengesController Build(Transform canvas, AppController app, GameController game, MenuController menu, out Material tubeMaterial)
    {
        ChallengesController controller = global::Build.Add<ChallengesController>("Challenges", canvas, true);
        Transform root = controller.transform;

        Button challengeButton = global::Build.Add<Button>("ChallengeButton", root, true);
        challengeButton.gameObject.AddComponent<Image>();
        challengeButton.onClick.AddListener(() => controller.OnChallengeButton());

        Vector2 outPosition = new Vector2(0, 0);
        Vector2 inPosition = new Vector2(-1080, 0);
        RectTransform panel = (RectTransform)global::Build.Node("Panel", root, true).transform;
        panel.anchoredPosition = inPosition;
        Animation panelAnim = panel.gameObject.AddComponent<Animation>();

        Button[] levelButtons = new Button[Count];
        GameObject[] completedMarks = new GameObject[Count];
        for (int i = 0; i < Count; i++)
        {
            int index = i;
            Button button = global::Build.Add<Button>("Level" + i, panel, true);
            button.gameObject.AddComponent<Image>();
            ((RectTransform)button.transform).anchoredPosition = new Vector2(-400 + (i % 5) * 200, 900 - (i / 5) * 200);
            button.onClick.AddListener(() => controller.OnLevelButton(index));
            levelButtons[i] = button;

            GameObject mark = global::Build.Node("Completed", button.transform, true);
            mark.AddComponent<Image>();
            mark.SetActive(false);
            completedMarks[i] = mark;
        }

        GameObject levelMenu = global::Build.Node("LevelMenu", root, true);
        Text levelTitleText = global::Build.Add<Text>("Title", levelMenu.transform, true);
        Text levelGoalText = global::Build.Add<Text>("Goal", levelMenu.transform, true);
        Button cancelButton = global::Build.Add<Button>("CancelButton", levelMenu.transform, true);
        cancelButton.gameObject.AddComponent<Image>();
        cancelButton.onClick.AddListener(() => controller.OnLevelMenuCancelButton());
        levelMenu.SetActive(false);

        tubeMaterial = new Material();
        tubeMaterial.name = "Tube";
        Color[] tubeColors = { new Color(0.9f, 0.9f, 0.9f), new Color(0.3f, 0.6f, 1f) };

        global::Build.Set(controller,
            "appController", app,
            "gameController", game,
            "menuController", menu,
            "challengeButtonObject", challengeButton.gameObject,
            "panel", panel,
            "outPosition", outPosition,
            "inPosition", inPosition,
            "panelAnim", panelAnim,
            "levelButtons", levelButtons,
            "completedMarks", completedMarks,
            "levelMenu", levelMenu,
            "levelTitleText", levelTitleText,
            "levelGoalText", levelGoalText,
            "tubeMaterial", tubeMaterial,
            "tubeColors", tubeColors);

        return controller;
    }
}

/*
 * Builds the shop's UI under the canvas and hands the created objects to a new ShopController. The
 * root carries the controller, a shop button calls its OnShopButton, and a panel holds one
 * clickable image per ball, each with a child locked mark. The buttons, marks, sprites, panel
 * positions and Animation, and the three controllers reach the controller through Build.Set.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The shop's part of the scene: the shop button, the panel with a button per ball (each with its
/// locked mark), the selected mark and placeholder ball sprites, wired to a ShopController.
/// </summary>
public static class ShopPanel
{
    public static ShopController Build(Transform canvas, AppController app, GameController game, MenuController menu)
    {
        // Matches the 18 entries of AppController.ballCompletions, and sizes the three arrays
        // below.
        int ballCount = 18;

        // Inside this method the plain name Build means the method itself, so the helper class is
        // reached through global::.
        GameObject root = global::Build.Node("Shop", canvas, true);
        ShopController shop = root.AddComponent<ShopController>();

        Image shopButtonImage = global::Build.Add<Image>("ShopButton", root.transform, true);
        Button shopButton = shopButtonImage.gameObject.AddComponent<Button>();
        shopButton.onClick.AddListener(shop.OnShopButton);
        ((RectTransform)shopButton.transform).anchoredPosition = new Vector2(400, -800);

        Vector2 outPosition = new Vector2(0, 0);
        Vector2 inPosition = new Vector2(0, -2000);
        RectTransform panel = (RectTransform)global::Build.Node("Panel", root.transform, true).transform;
        // The panel starts at inPosition; outPosition is only handed to the controller.
        panel.anchoredPosition = inPosition;
        Animation panelAnim = panel.gameObject.AddComponent<Animation>();

        Button[] ballButtons = new Button[ballCount];
        GameObject[] lockedMarks = new GameObject[ballCount];
        Sprite[] ballSprites = new Sprite[ballCount];

        for (int i = 0; i < ballCount; i++)
        {
            Sprite sprite = global::Build.Placeholder("ball" + i);
            ballSprites[i] = sprite;

            // A grid of 3 columns and 6 rows.
            Image image = global::Build.Add<Image>("Ball" + i, panel, true);
            image.sprite = sprite;
            ((RectTransform)image.transform).anchoredPosition = new Vector2(-300 + (i % 3) * 300, 500 - (i / 3) * 200);
            Button button = image.gameObject.AddComponent<Button>();
            // Copied on each pass so each lambda gets its own value; capturing i itself would make
            // every button pass 18.
            int index = i;
            button.onClick.AddListener(() => shop.OnBallButton(index));

            ballButtons[i] = button;
            lockedMarks[i] = global::Build.Node("Locked", image.transform, true);
        }

        RectTransform selectedMark = (RectTransform)global::Build.Node("SelectedMark", panel, true).transform;

        global::Build.Set(shop,
            "appController", app,
            "gameController", game,
            "menuController", menu,
            "shopButtonObject", shopButton.gameObject,
            "panel", panel,
            "outPosition", outPosition,
            "inPosition", inPosition,
            "panelAnim", panelAnim,
            "ballButtons", ballButtons,
            "lockedMarks", lockedMarks,
            "selectedMark", selectedMark,
            "ballSprites", ballSprites);

        return shop;
    }
}

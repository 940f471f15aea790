using UnityEngine;
using UnityEngine.UI;

public class ShopController : MonoBehaviour
{
    private const string SelectedBallKey = "SelectedBall";

    [Header("Controllers")]
    [SerializeField] private AppController appController;
    [SerializeField] private GameController gameController;
    [SerializeField] private MenuController menuController;

    [Header("Shop button")]
    [SerializeField] private GameObject shopButtonObject;

    [Header("Panel")]
    [SerializeField] private RectTransform panel;
    [SerializeField] private Vector2 outPosition;
    [SerializeField] private Vector2 inPosition;
    [SerializeField] private Animation panelAnim;

    [Header("Balls")]
    [SerializeField] private Button[] ballButtons;
    [SerializeField] private GameObject[] lockedMarks;
    [SerializeField] private RectTransform selectedMark;
    [SerializeField] private Sprite[] ballSprites;

    private int selectedBall = 0;
    private bool panelOut = false;
    private bool interactable = true;

    private void Start()
    {
        // The ball chosen at the last launch; one that is no longer unlocked falls back to ball 0.
        selectedBall = PlayerPrefs.GetInt(SelectedBallKey, 0);
        if (!appController.ballCompletions[selectedBall])
        {
            selectedBall = 0;
        }

        // The player starts on ball 0, so only another ball needs switching.
        if (selectedBall != 0)
        {
            gameController.Show(selectedBall);
        }

        UpdateAll();
    }

    public void OnShopButton()
    {
        if (!interactable)
        {
            return;
        }

        if (!panelOut)
        {
            // Input is enabled only when the home screen is ready; mid-round or mid-transition the
            // menu ignores the shop, so it must not open.
            if (!gameController.GetInputEnabled())
            {
                return;
            }

            menuController.OnShopButton();
            UpdateAll();
            SetOut(true);
        }
        else
        {
            SetOut(false);

            // MenuController.OnStartButton closes the shop through here after it has made the start
            // button unclickable, so the start button is made clickable again.
            menuController.startButtonClickable = true;

            gameController.Show(selectedBall);
            menuController.OnCloseShop();
            menuController.PlayButtonSound();
        }
    }

    public void OnBallButton(int index)
    {
        if (!appController.ballCompletions[index])
        {
            return;
        }

        selectedBall = index;
        PlayerPrefs.SetInt(SelectedBallKey, index);
        UpdateAll();

        // From the unlock screen's "use" button the shop is not out, so the ball switches now;
        // from the shop it switches when the shop closes.
        if (!panelOut)
        {
            gameController.Show(index);
        }
    }

    public void UpdateAll()
    {
        int ballCount = 18;
        for (int i = 0; i < ballCount; i++)
        {
            bool unlocked = appController.ballCompletions[i];
            lockedMarks[i].SetActive(!unlocked);
            ballButtons[i].interactable = unlocked;
        }

        selectedMark.anchoredPosition = ballButtons[selectedBall].GetComponent<RectTransform>().anchoredPosition;
    }

    public Sprite GetCurrentBallSprite()
    {
        return ballSprites[selectedBall];
    }

    public void SetOut(bool value)
    {
        panelOut = value;
        if (value)
        {
            panel.anchoredPosition = outPosition;
            panelAnim.Play("shop-out");
        }
        else
        {
            panel.anchoredPosition = inPosition;
            panelAnim.Play("shop-in");
        }
    }

    public bool GetShopPanelOut()
    {
        return panelOut;
    }

    public void SetInteractable(bool value)
    {
        interactable = value;
        shopButtonObject.GetComponent<Button>().interactable = value;
    }

    public void OnStartGame()
    {
        shopButtonObject.SetActive(false);
    }

    public void OnBackToStart()
    {
        shopButtonObject.SetActive(true);
        SetInteractable(true);
    }
}

/*
 * Runs the challenge levels: a panel of level buttons that slides between outPosition and
 * inPosition, a level menu with the title and goal, and the tube colour. OnLevelButton stores
 * currentLevel and starts the level through GameController.RestartWithLevel. AfterStartButton and
 * FinishChallenge read currentLevel, and OnEndRound picks its path from completedThisRound, which
 * FinishChallenge sets. OnLevelMenuCancelButton and OnBackFromFinished set the level back to -1
 * and turn the challenge off. A failed or cancelled level ends with GameController._Restart
 * building a free play row.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class ChallengesController : MonoBehaviour
{
    [Header("Controllers")]
    [SerializeField] private AppController appController;
    [SerializeField] private GameController gameController;
    [SerializeField] private MenuController menuController;

    [Header("Panel")]
    [SerializeField] private GameObject challengeButtonObject;
    [SerializeField] private RectTransform panel;
    [SerializeField] private Vector2 outPosition;
    [SerializeField] private Vector2 inPosition;
    [SerializeField] private Animation panelAnim;
    /// <summary>
    /// Locked and unlocked together by SetInteractable.
    /// </summary>
    [SerializeField] private Button[] levelButtons;
    /// <summary>
    /// Indexed like AppController.challengeCompletions, so it cannot be longer than that array's 50
    /// entries.
    /// </summary>
    [SerializeField] private GameObject[] completedMarks;

    [Header("Level menu")]
    [SerializeField] private GameObject levelMenu;
    [SerializeField] private Text levelTitleText;
    [SerializeField] private Text levelGoalText;

    [Header("Tubes")]
    [SerializeField] private Material tubeMaterial;
    /// <summary>
    /// Index 0 is the free play colour and index 1 the colour during a challenge, so at least two
    /// are needed.
    /// </summary>
    [SerializeField] private Color[] tubeColors;

    // The goal of each challenge, from the targets and counted values in GameController.AddToScore.
    private static readonly string[] goals =
    {
        "Reach 10 platforms", "Reach 5 platforms", "Score 50 points", "Hit 10 dots", "Hit 2 shooters",
        "Hit 15 dots", "Hit 18 dots", "Score 100 points", "Hit 4 shooters", "Reach 40 platforms",
        "Reach 15 platforms", "Score 150 points", "Reach 60 platforms", "Score 100 points", "Hit 15 dots",
        "Reach 15 platforms", "Score 200 points", "Reach 20 platforms", "Reach 50 platforms", "Reach 20 platforms",
        "Reach 45 platforms", "Score 50 points", "Hit 8 shooters", "Reach 60 platforms", "Reach 25 platforms",
        "Reach 30 platforms", "Reach 50 platforms", "Reach 7 platforms", "Reach 30 platforms", "Score 300 points",
        "Hit 4 shooters", "Hit 20 dots", "Score 100 points", "Reach 40 platforms", "Hit 4 shooters",
        "Hit 20 dots", "Hit 10 dots", "Reach 25 platforms", "Reach 50 platforms", "Hit 4 shooters",
        "Reach 50 platforms", "Reach 50 platforms", "Score 100 points", "Reach 51 platforms", "Score 300 points",
        "Hit 6 shooters", "Score 400 points", "Reach 10 platforms", "Hit 8 shooters", "Score 500 points"
    };

    private bool challengeActive = false;
    /// <summary>
    /// -1 while no challenge runs; otherwise an index into goals and challengeCompletions, 0 to 49.
    /// </summary>
    private int currentLevel = -1;
    /// <summary>
    /// Set only by FinishChallenge and read by OnEndRound to choose between the finish screen and a
    /// retry.
    /// </summary>
    private bool completedThisRound = false;
    private bool panelOut = false;
    /// <summary>
    /// Cleared by OnShowUnlock and set again only by OnBackFromFinished; it blocks the challenge
    /// button and level buttons.
    /// </summary>
    private bool interactable = true;

    public bool GetChallengeActive()
    {
        return challengeActive;
    }

    public int GetCurrentLevel()
    {
        return currentLevel;
    }

    public bool GetChallengePanelOut()
    {
        return panelOut;
    }

    public void OnChallengeButton()
    {
        if (!interactable)
        {
            return;
        }

        // After this call panelOut holds the new state, so the branch below tests where the panel
        // now is.
        SetOut(!panelOut);

        if (panelOut)
        {
            // Refreshed on each opening, so completions saved since the last opening are shown.
            UpdatePanel();
        }
        else
        {
            // MenuController.OnStartButton closes the panel through here after it has made the
            // start button unclickable, so the start button is made clickable again.
            menuController.startButtonClickable = true;

            // After a finished challenge the panel comes out with game input off; closing it
            // brings the input and the start button back.
            if (!gameController.GetInputEnabled())
            {
                gameController.StartCoroutine(gameController.WaitThenEnableInput());
            }
        }

        menuController.PlayButtonSound();
    }

    public void SetOut(bool isOut)
    {
        panelOut = isOut;
        panel.anchoredPosition = isOut ? outPosition : inPosition;
        panelAnim.Play(isOut ? "panel-out" : "panel-in");
    }

    public void SetInteractable(bool value)
    {
        interactable = value;
        for (int i = 0; i < levelButtons.Length; i++)
        {
            levelButtons[i].interactable = value;
        }
    }

    public void HideChallengeButton()
    {
        challengeButtonObject.SetActive(false);
    }

    public void OnStartGame()
    {
        SetOut(false);
        challengeButtonObject.SetActive(false);
    }

    public void OnBackToStart()
    {
        // With LEVELING_ENABLED on, the button hidden by OnStartGame stays hidden.
        if (!appController.LEVELING_ENABLED)
        {
            challengeButtonObject.SetActive(true);
        }
    }

    public void OnShowUnlock()
    {
        SetInteractable(false);
        SetOut(false);
    }

    public void ReLayer(bool isOut)
    {
        SetOut(isOut);
        // In Unity UI a later sibling is drawn over the earlier ones, so this puts the panel on
        // top.
        panel.SetAsLastSibling();
    }

    public void UpdatePanel()
    {
        for (int i = 0; i < completedMarks.Length; i++)
        {
            // Completion 3 set to true shows mark 3; a false entry hides it.
            completedMarks[i].SetActive(appController.challengeCompletions[i]);
        }
    }

    public void OnLevelButton(int index)
    {
        // The tutorial (level 0) comes before any challenge: its round would take the challenge's.
        if (!interactable || challengeActive || appController.leveledChallengeNumber == 0)
        {
            return;
        }

        currentLevel = index;
        challengeActive = true;
        completedThisRound = false;

        SetOut(false);
        menuController.SetTotalDistance(index);
        // Cleared back to index 0 by ResetTubeColor when the challenge is cancelled or left.
        tubeMaterial.color = tubeColors[1];
        menuController.PlayButtonSound();

        gameController.RestartWithLevel(index, false);
    }

    public IEnumerator AfterStartButton(bool challengeRestart)
    {
        levelMenu.SetActive(true);
        levelTitleText.text = "Challenge " + (currentLevel + 1);
        // currentLevel 0 gives "Challenge 1" and the first goal; with currentLevel at -1 the goals
        // lookup throws IndexOutOfRangeException.
        levelGoalText.text = goals[currentLevel];
        yield break;
    }

    public void OnLevelMenuStartButton()
    {
        levelMenu.SetActive(false);
        gameController.StartLevelRound();
    }

    public void OnLevelMenuCancelButton()
    {
        levelMenu.SetActive(false);
        // Cancelling sets the state back as OnBackFromFinished does, without recording a
        // completion.
        challengeActive = false;
        currentLevel = -1;
        ResetTubeColor();

        menuController.CancelLevelMenu();
        // CancelLevelMenu goes back to the home screen after 0.5 s; the free play row is made then.
        gameController.StartCoroutine(WaitThenRestartFreePlay(0.5f));
    }

    public void FinishChallenge()
    {
        // Outside a challenge nothing is recorded, and only the menu is told.
        if (challengeActive)
        {
            appController.challengeCompletions[currentLevel] = true;
            completedThisRound = true;
            // This object may be inactive (unlock screen), so the game controller runs the coroutine.
            gameController.StartCoroutine(gameController.WaitThenSaveChallengeCompletions());
        }

        menuController.FinishChallenge();
    }

    public void OnEndRound()
    {
        if (completedThisRound)
        {
            menuController.FinishChallengeBackToMenu();
        }
        else
        {
            // A failed level goes back to its level screen, and the free play row is built at once
            // rather than after a delay.
            menuController.BackToLevel();
            RestartFreePlay();
        }
    }

    public void OnBackFromFinished(bool finished)
    {
        challengeActive = false;
        currentLevel = -1;
        completedThisRound = false;

        levelMenu.SetActive(false);
        ResetTubeColor();
        UpdatePanel();
        SetInteractable(true);

        // A finished challenge brings the panel out to show its new completion mark.
        SetOut(finished);
    }

    public int ResetTubeColor()
    {
        tubeMaterial.color = tubeColors[0];
        // The return value is always 0.
        return 0;
    }

    private IEnumerator WaitThenRestartFreePlay(float t)
    {
        // WaitForSeconds counts scaled time, so the delay stretches with Time.timeScale.
        yield return new WaitForSeconds(t);
        RestartFreePlay();
    }

    private void RestartFreePlay()
    {
        // The same arguments AppController passes at Start and in OnRestart.
        gameController._Restart(false, "0123456", false, appController.interstitialDuringChallenge, false);
    }
}

/*
 * Binds a button to an on/off preference stored under prefName, where 0 means on and 1 means off,
 * and swaps the button sprite to match. Enabling reads the stored state and applies it without
 * notifying anyone. Each click flips the state, saves it and asks GDPRConsentManager to apply the
 * change.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleButton : MonoBehaviour
{
    public Sprite imgToggleOn;
    public Sprite imgToggleOff;
    public Button btnToggle;
    public bool isToggleOn = true;
    public string prefName;

    private void OnEnable()
    {
        // A missing key reads as 0, so the toggle starts on.
        isToggleOn = (PlayerPrefs.GetInt(prefName, 0) == 0) ? true : false;
        InitChangeToggleState();
        if (btnToggle != null)
        {
            btnToggle.onClick.AddListener(() =>
            {
                isToggleOn = !isToggleOn;
                ChangeToggleState();
            });
        }
    }

    private void OnDisable()
    {
        if (btnToggle != null)
        {
            // Removes every listener on the button, including any added by other components, so
            // that OnEnable's next AddListener does not stack a duplicate.
            btnToggle.onClick.RemoveAllListeners();
        }
    }

    void ChangeToggleState()
    {
        if (isToggleOn)
        {
            PlayerPrefs.SetInt(prefName, 0);
            btnToggle.GetComponent<Image>().sprite = imgToggleOn;
        }
        else
        {
            PlayerPrefs.SetInt(prefName, 1);
            btnToggle.GetComponent<Image>().sprite = imgToggleOff;
        }

        // Set updated consent
        Singleton<GDPRConsentManager>.Instance.OnGDPRStatusChange(false);
    }

    void InitChangeToggleState()
    {
        if (isToggleOn)
        {
            PlayerPrefs.SetInt(prefName, 0);
            btnToggle.GetComponent<Image>().sprite = imgToggleOn;
        }
        else
        {
            PlayerPrefs.SetInt(prefName, 1);
            btnToggle.GetComponent<Image>().sprite = imgToggleOff;
        }
    }
}

using System;
using UnityEngine;

/// <summary>
/// Answers the player's consent to personalised ads and data collection: the stored choice at start,
/// and the new one after each change of the consent toggle.
/// </summary>
public class GDPRConsentManager : Singleton<GDPRConsentManager>
{
    public static event Action<bool> OnGDPRVerified;

    [SerializeField]
    private ToggleButton consentToggle;

    void OnEnable()
    {
        // Saved before any Start, so that AdController's first ad request reads the same consent.
        SaveConsent();
    }

    void Start()
    {
        OnGDPRStatusChange(true);
    }

    public void OnGDPRStatusChange(bool atStart)
    {
        bool consent = SaveConsent();
        Debug.Log((atStart ? "Stored" : "Changed") + " consent: " + consent);

        if (OnGDPRVerified != null)
        {
            OnGDPRVerified(consent);
        }
    }

    /// <summary>
    /// The toggle stores 0 for on (consent given) and 1 for off; AdController reads
    /// isPersonalizedContentallowed with 1 for allowed.
    /// </summary>
    private bool SaveConsent()
    {
        bool consent = PlayerPrefs.GetInt(consentToggle.prefName, 0) == 0;
        PlayerPrefs.SetInt("isPersonalizedContentallowed", consent ? 1 : 0);
        return consent;
    }
}

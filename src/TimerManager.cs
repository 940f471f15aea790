/*
 * Keeps one persistent timer object that adds 1 to AdTimer each second while
 * GameController.isGamePlay is true. AdController reads AdTimer to space out interstitials and
 * sets it to zero when one is dismissed.
 */
using UnityEngine;

public class TimerManager : MonoBehaviour
{
	public static TimerManager Instance;

    [HideInInspector]
    public float AdTimer;
    [HideInInspector]
    public float currentLevelPlayTime;

    private float recordCurrentTime;
    private bool currentTimeRecorded;

	void Start ()
	{
		// DONT DESTROY PREFAB
		if (Instance == null) {
			Instance = this;
		} else {
			Destroy (this.gameObject);
		}

		DontDestroyOnLoad (this.gameObject);

		if ( !IsInvoking ("IncreseTimer") ) {
			InvokeRepeating ("IncreseTimer", 1f, 1f);
		}
	}	

    public void IncreseTimer()
    {
        if (GameController.isGamePlay)
        {
            // Update AD Timer
            AdTimer += 1;
        }
    }
}

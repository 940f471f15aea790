/*
 * On Awake, writes the application's version string into the assigned UI Text.
 */
using UnityEngine;
using UnityEngine.UI;

public class AppVersion : MonoBehaviour
{
	public Text txtVersion;

	void Awake ()
	{
		txtVersion.text = Application.version;
	}
}

/*
 * On click, opens the trimmed text of the button's first child Text as a URL. The click does
 * nothing when there is no child or the first child has no Text. The listener is added on enable,
 * and all listeners are removed on disable.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class URLButton : MonoBehaviour
{
    Button thisButton;

    void Awake()
    {
        thisButton = GetComponent<Button>();
    }

    private void OnEnable()
    {
        thisButton.onClick.AddListener(() =>
        {
            if (thisButton.transform.childCount > 0 && thisButton.transform.GetChild(0).GetComponent<Text>() != null)
            {
    			Application.OpenURL(thisButton.transform.GetChild(0).GetComponent<Text>().text.Trim());           	
            }
        });
    }

    private void OnDisable()
    {
        thisButton.onClick.RemoveAllListeners();
    }
}

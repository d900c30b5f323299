/*
 * Sets a Text, taken from this object if unassigned, to Key's translation on Awake.
 */
using UnityEngine.UI;
using UnityEngine;

public class Translation : MonoBehaviour
{
    public Text Text;

    public string Key;

    private void Awake()
    {
        if (Text == null)
        {
            Text = GetComponent<Text>();
        }

        Text.text = LocalizationManager.Translate(Key);
    }
}

/*
 * A reward panel: showItem fills in its sprite and caption, and a click hides the panel and then
 * raises Closed with the panel itself as the argument.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public sealed class LuckyDrawRewardShow : MonoBehaviour
{
    public Image Image;
    public Text Text;

    public event Action<MonoBehaviour> Closed;

    public void OnClicked()
    {
        gameObject.SetActive(false);
        Closed?.Invoke(this);
    }

    public void showItem(Sprite sprite, string t)
    {
        Image.sprite = sprite;
        Text.text = t;
    }
}

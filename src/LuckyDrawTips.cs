using UnityEngine;

public sealed class LuckyDrawTips : MonoBehaviour
{
    public LuckyDrawUI LuckyDrawUI;

    public GameObject[] Items;

    // Start is called before the first frame update
    private void Start()
    {
        // Starts hidden. The tips button toggles it on each click.
        gameObject.SetActive(false);
    }

    public void OnTipsButtonClicked()
    {
        var isActive = gameObject.activeSelf;
        gameObject.SetActive(!isActive);
    }
}

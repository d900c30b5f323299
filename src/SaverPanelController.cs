/*
 * Holds references to panel objects. OnClick logs a message and uses SendMessageUpwards to run
 * StartGame on this object and its ancestors.
 */
using UnityEngine;

public class SaverPanelController : MonoBehaviour
{
    public GameObject HeadParent;
    public GameObject NewGame;

    public GameObject Equip1Panel;
    public GameObject Equip2Panel;
    public GameObject Equip3Panel;
    public GameObject TimePanel;
    public GameObject CoinPanel;

    void Start()
    {
    }

    void Update()
    {
    }

    void Refresh()
    {
    }

    public void OnClick()
    {
        Debug.Log("start game");
        SendMessageUpwards("StartGame");
    }
}

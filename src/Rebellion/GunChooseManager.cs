/*
 * Pairs the two choice stations under this object so that taking one hides the other.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Rebellion {
public class GunChooseManager : MonoBehaviour {

    // 已经选择的武器位
    Dictionary<int, GunChooseController> dic = new Dictionary<int, GunChooseController>();
    // Use this for initialization
    void Start()
    {
        var chooses = GetComponentsInChildren<GunChooseController>();
        foreach (var item in chooses)
        {
            item.ChoiceMade += OnItemTake;
            dic[item.type] = item;
        }
    }
    private void OnItemTake(int type)
    {
        // (type + 1) % 2 maps 0 to 1 and 1 to 0. Both types must be registered in Start, or the
        // lookup throws.
        dic[(type + 1) % 2].Disappear();
    }
}
}

/*
 * Builds a DOTween sequence on target at Start. The target moves to Y 2 while rotating to 135°
 * about Y, then scales Y to 0.2. A relative +4 X move is inserted at time 0 and spans the 2 s the
 * sequence lasts at that point. The sequence plays four times as a yoyo.
 */
using DG.Tweening;
using UnityEngine;
 
public class Sequences : MonoBehaviour
{
    public Transform target;
   
    // Use this for initialization
    void Start()
    {
        //创建一个动画合集
        Sequence mySequence = DOTween.Sequence();
        //插入一个动画到末尾，上下移动
        mySequence.Append(target.DOMoveY(2, 1));

        //插入一段动画（和上一个动画重叠），旋转
        mySequence.Join(target.DORotate(new Vector3(0, 135, 0), 1, RotateMode.Fast));
        //插入一个动画到末尾，a缩放
        mySequence.Append(target.DOScaleY(0.2f, 1));
        //插入一段动画（和第一个动画重叠）
        mySequence.Insert(0, target.DOMoveX(4, mySequence.Duration()).SetRelative());
        //循环动画集合
        mySequence.SetLoops(4, LoopType.Yoyo);
    }
}

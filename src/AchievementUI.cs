/*
 * An empty MonoBehaviour with no fields or methods, so attaching it adds no behavior.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class AchievementUI : MonoBehaviour
{        
}

/*
 * Switches the basement scenery between game modes by toggling cached window and shadow objects.
 * Awake collects every child of Window and, under each child of Shadow, its Normal and Hard
 * objects; ChangeMode then turns them on or off, so it must run after Awake.
 */
using UnityEngine;
using DG.Tweening;
namespace Rebellion
{
    public sealed class BasementEnvController : MonoBehaviour
    {

        private SpriteRenderer[] m_SkullSpriteRendererArray = null;
        GameObject[] Window;
        GameObject[] ShadowNormal;
        GameObject[] ShadowHard;


        void Awake()
        {
            var windowTF=transform.Find("Window");
            Window = new GameObject[windowTF.childCount];
            for (int i = 0; i < windowTF.childCount; i++)
            {
                Window[i] = windowTF.GetChild(i).gameObject;
            }
            var shadowTF=transform.Find("Shadow");
            ShadowNormal=new GameObject[shadowTF.childCount];
            ShadowHard=new GameObject[shadowTF.childCount];
             for (int i = 0; i < shadowTF.childCount; i++)
            {
                ShadowNormal[i] = shadowTF.GetChild(i).Find("Normal").gameObject;
                ShadowHard[i] = shadowTF.GetChild(i).Find("Hard").gameObject;
            }
        }

        /// <summary>
        /// Windows show only in Hard mode, and each shadow shows its Normal or Hard version; any
        /// other mode hides the windows and both shadow versions.
        /// </summary>
        public void ChangeMode(GameMode mode)
        {
            for (int i = 0; i < Window.Length; i++)
            {
                Window[i].SetActive(mode==GameMode.Hard);
            }
            for (int i = 0; i < ShadowNormal.Length; i++)
            {
                ShadowNormal[i].SetActive(mode==GameMode.Normal);
                ShadowHard[i].SetActive(mode==GameMode.Hard);
            }
        }
    }
}

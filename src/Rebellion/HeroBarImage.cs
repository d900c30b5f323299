/*
 * Swaps a filled bar image's sprite every frame, using full once fillAmount reaches 1 and normal
 * below that.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
public class HeroBarImage : MonoBehaviour
{
    private Image image;
    public Sprite normal;
    public Sprite full;
    void Start()
    {
        image=GetComponent<Image>();
    }
    void Update()
    {
        if (image!=null)
        {
            if (image.fillAmount>=1)
            {
                // The sprite is compared first so it is reassigned only when the fill crosses 1.
                if (image.sprite!=full)
                {
                    image.sprite=full;
                }
            }else
            {
                if (image.sprite!=normal)
                {
                    image.sprite=normal;
                }
            }
        }
    }
}
}

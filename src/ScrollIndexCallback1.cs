/*
 * A scroll cell that names itself and sets its text to "Cell n" for the index it receives, and
 * tints its image with Rainbow(idx / 50).
 */
using UnityEngine;
using UnityEngine.UI;
 
public class ScrollIndexCallback1 : MonoBehaviour
{
   //Cell图片
   public Image image;
   //Cell文本
   public Text text;

   //滚动UI单元格索引回调方法
   void ScrollCellIndex(int idx)
   {
      //设置单元格内容
      string cellText = "Cell " + idx.ToString();
      //如果文本不为空
      if (text != null)
      {
         text.text = cellText;
      }
      //如果图片不为空
      if (image != null)
      {
         // Indexes 0..50 cover the full hue circle. For example, idx 25 gives 0.5, which is cyan
         // (0,1,1). Indexes of 50 or more, and negative ones, clamp to red.
         image.color = Rainbow(idx / 50f);
      }
      //单元格对象名称
      gameObject.name = cellText;
   }

   /// <summary>
   /// Hue to RGB: progress*6 picks one of six segments and f ramps within it. For example, 0.25
   /// gives i = 1 and f = 0.5, which is (0.5,1,0). Progress 1 gives i = 6, which wraps to case 0
   /// and returns red.
   /// </summary>
   public static Color Rainbow(float progress)
   {
      progress = Mathf.Clamp01(progress);
      float r = 0f, g = 0f, b = 0f;
      int i = (int)(progress * 6);
      float f = progress * 6 - i;
      float q = 1 - f;

      switch (i % 6)
      {
         case 0: r = 1f; g = f; b = 0f; break;
         case 1: r = q; g = 1f; b = 0f; break;
         case 2: r = 0f; g = 1f; b = f; break;
         case 3: r = 0f; g = q; b = 1f; break;
         case 4: r = f; g = 0f; b = 1f; break;
         case 5: r = 1f; g = 0; b = q; break;
      }

      return new Color(r, g, b);
   }
}

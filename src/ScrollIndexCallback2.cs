/*
 * A scroll cell that names itself "Cell n" and sets its preferred width from the repeating pattern
 * 100, 150, 50. For example, idx 4 gives 4%3 = 1, so the width is 150; Mathf.Abs maps negative
 * indexes into range.
 */
using UnityEngine;
using UnityEngine.UI;
 
public class ScrollIndexCallback2 : MonoBehaviour
{
   //Cell文本
   public Text text;
   //Cell布局
   public LayoutElement element;

   //所有单元格宽度集合
   static float[] cellWidths = new float[3] { 100, 150, 50 };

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
      //设置单元格布局宽度
      element.preferredWidth = cellWidths[Mathf.Abs(idx) % 3];
      //单元格对象名称
      gameObject.name = cellText;
   }
}

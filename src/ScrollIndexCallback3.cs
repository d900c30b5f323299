/*
 * A scroll cell that only writes "Cell n" into its text, when one is assigned, for each index it
 * receives.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollIndexCallback3 : MonoBehaviour
{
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
   }
}

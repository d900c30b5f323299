/*
 * Draws an editor view of a chain of map cells. Each MapList entry is placed on a grid by its X
 * and Y. Its Top, Bottom, Left and Right fields hold indices of neighbouring entries in the same
 * array, with -1 meaning no neighbour. OnDrawGizmosSelected reads the array and draws one box per
 * cell plus a bar for each link. ClearData assigns that same -1 marker to the four link fields in
 * its loop.
 */
using UnityEngine;

namespace Rebellion
{
    public class MapEditor : MonoBehaviour
    {
        public void ClearData()
        {
            // A null or empty list is left alone, so the loop runs only when there is at least one
            // entry.
            if (this.MapList != null && this.MapList.Length != 0)
            {
                MapConfigStructSerializable[] mapList = this.MapList;
                for (int i = 0; i < mapList.Length; i++)
                {
                    MapConfigStructSerializable mapConfigStructSerializable = mapList[i];
                    mapConfigStructSerializable.Top = -1;
                    mapConfigStructSerializable.Bottom = -1;
                    mapConfigStructSerializable.Left = -1;
                    mapConfigStructSerializable.Right = -1;
                }
            }
        }

        private void OnDrawGizmosSelected()
        {
            if (this.MapList == null || this.MapList.Length == 0)
            {
                return;
            }
            // Setting the gizmo matrix to the local-to-world matrix means the grid positions below
            // are local to this object and follow its position, rotation and scale.
            Gizmos.matrix = base.transform.localToWorldMatrix;
            Gizmos.color = Color.green;
            // SelectedMap counts from 1, so the default of 1 marks the first entry. A value of 0,
            // or one above MapList.Length, matches no index, and every cell is then drawn solid.
            int selectedIndex = this.SelectedMap - 1;
            for (int i = 0; i < this.MapList.Length; i++)
            {
                MapConfigStructSerializable cell = this.MapList[i];
                // Grid coordinates are scaled by CellSpacing: a cell at X 3, Y -1 is drawn centred
                // at (6, -2).
                Vector2 cellPos = new Vector2((float)cell.X * CellSpacing, (float)cell.Y * CellSpacing);
                // The selected cell is drawn as an outline so it stands apart from the filled
                // ones.
                if (i == selectedIndex)
                {
                    Gizmos.DrawWireCube(cellPos, this.cellSize);
                }
                else
                {
                    Gizmos.DrawCube(cellPos, this.cellSize);
                }
                // Any link value other than -1 is used directly as an index into MapList, so it
                // must be a valid index or the access throws IndexOutOfRangeException. The bar is
                // centred halfway between the two cells. For neighbours one grid step apart the
                // centres are 2 units apart and the cells are 1 unit wide, so a 1-unit LinkLength
                // spans exactly the gap between their edges.
                if (cell.Left != -1)
                {
                    MapConfigStructSerializable leftCell = this.MapList[cell.Left];
                    Vector2 leftPos = new Vector2((float)leftCell.X * CellSpacing, (float)leftCell.Y * CellSpacing);
                    Gizmos.DrawCube((cellPos + leftPos) / 2f, new Vector2(LinkLength, 0.2f));
                }
                // Vertical links swap the bar's size so it is 0.2 wide and LinkLength tall. A link
                // stored on both cells is drawn twice at the same spot.
                if (cell.Bottom != -1)
                {
                    MapConfigStructSerializable bottomCell = this.MapList[cell.Bottom];
                    Vector2 bottomPos = new Vector2((float)bottomCell.X * CellSpacing, (float)bottomCell.Y * CellSpacing);
                    Gizmos.DrawCube((cellPos + bottomPos) / 2f, new Vector2(0.2f, LinkLength));
                }
                if (cell.Right != -1)
                {
                    MapConfigStructSerializable rightCell = this.MapList[cell.Right];
                    Vector2 rightPos = new Vector2((float)rightCell.X * CellSpacing, (float)rightCell.Y * CellSpacing);
                    Gizmos.DrawCube((cellPos + rightPos) / 2f, new Vector2(LinkLength, 0.2f));
                }
                if (cell.Top != -1)
                {
                    MapConfigStructSerializable topCell = this.MapList[cell.Top];
                    Vector2 topPos = new Vector2((float)topCell.X * CellSpacing, (float)topCell.Y * CellSpacing);
                    Gizmos.DrawCube((cellPos + topPos) / 2f, new Vector2(0.2f, LinkLength));
                }
            }
        }

        [Header("地图链")]
        public MapConfigStructSerializable[] MapList;
        /// <summary>
        /// Distance between neighbouring cell centres in drawing units; with a cellSize of 1 this
        /// leaves a gap of 1 between cells.
        /// </summary>
        private const float CellSpacing = 2f;
        private const float LinkLength = 1f;
        [InspectorText("选中房间")]
        public int SelectedMap = 1;
        private readonly Vector2 cellSize = new Vector2(1f, 1f);
    }
}

using UnityEngine;

namespace Rebellion
{
    /// <summary>
    /// Editor helper that draws the configured map chain as gizmos while this object is selected.
    /// </summary>
    public class MapEditor : MonoBehaviour
    {
        public void ClearData()
        {
            if (this.MapList != null && this.MapList.Length != 0)
            {
                MapConfigStructSerializable[] mapList = this.MapList;
                for (int i = 0; i < mapList.Length; i++)
                {
                    MapConfigStructSerializable mapConfigStructSerializable = mapList[i];
                    // -1 is the value the gizmo drawing treats as "no link".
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
            // Gizmo positions below are in this object's local space.
            Gizmos.matrix = base.transform.localToWorldMatrix;
            Gizmos.color = Color.green;
            // SelectedMap counts from 1 while i counts from 0. A value of 0 or less matches no
            // cell.
            int num = this.SelectedMap - 1;
            for (int i = 0; i < this.MapList.Length; i++)
            {
                MapConfigStructSerializable mapConfigStructSerializable = this.MapList[i];
                // Grid coordinates are doubled. With 1-unit cubes this leaves a 1-unit gap, e.g.
                // cell (3,1) is drawn at (6,2).
                Vector2 vector = new Vector2((float)mapConfigStructSerializable.X * 2f, (float)mapConfigStructSerializable.Y * 2f);
                if (i == num)
                {
                    // The selected cell is drawn hollow so it stands out from the solid ones.
                    Gizmos.DrawWireCube(vector, this.cellSize);
                }
                else
                {
                    Gizmos.DrawCube(vector, this.cellSize);
                }
                // A link is an index into MapList and must be in range. Its bar is drawn at the
                // midpoint between the two cells; linked pairs draw the same bar from both ends.
                if (mapConfigStructSerializable.Left != -1)
                {
                    MapConfigStructSerializable mapConfigStructSerializable2 = this.MapList[mapConfigStructSerializable.Left];
                    Vector2 a = new Vector2((float)mapConfigStructSerializable2.X * 2f, (float)mapConfigStructSerializable2.Y * 2f);
                    Gizmos.DrawCube((vector + a) / 2f, new Vector2(1f, 0.2f));
                }
                if (mapConfigStructSerializable.Bottom != -1)
                {
                    MapConfigStructSerializable mapConfigStructSerializable3 = this.MapList[mapConfigStructSerializable.Bottom];
                    Vector2 a2 = new Vector2((float)mapConfigStructSerializable3.X * 2f, (float)mapConfigStructSerializable3.Y * 2f);
                    // Vertical links use a tall, thin bar; horizontal links use a wide one.
                    Gizmos.DrawCube((vector + a2) / 2f, new Vector2(0.2f, 1f));
                }
                if (mapConfigStructSerializable.Right != -1)
                {
                    MapConfigStructSerializable mapConfigStructSerializable4 = this.MapList[mapConfigStructSerializable.Right];
                    Vector2 a3 = new Vector2((float)mapConfigStructSerializable4.X * 2f, (float)mapConfigStructSerializable4.Y * 2f);
                    Gizmos.DrawCube((vector + a3) / 2f, new Vector2(1f, 0.2f));
                }
                if (mapConfigStructSerializable.Top != -1)
                {
                    MapConfigStructSerializable mapConfigStructSerializable5 = this.MapList[mapConfigStructSerializable.Top];
                    Vector2 a4 = new Vector2((float)mapConfigStructSerializable5.X * 2f, (float)mapConfigStructSerializable5.Y * 2f);
                    Gizmos.DrawCube((vector + a4) / 2f, new Vector2(0.2f, 1f));
                }
            }
        }

        [Header("地图链")]
        public MapConfigStructSerializable[] MapList;
        private const float CellSpacing = 2f;
        private const float LinkLength = 1f;
        [InspectorText("选中房间")]
        public int SelectedMap = 1;
        private readonly Vector2 cellSize = new Vector2(1f, 1f);
    }
}

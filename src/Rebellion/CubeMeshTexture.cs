/*
 * On enable, replaces the UVs of the attached mesh with a fixed 24-entry layout that maps each
 * group of four vertices to one cell of a 3×3 grid on the texture, using six cells in the lower
 * two rows. Cell edges such as 0.333/0.334 and 0.666/0.667 leave a thin gap between neighboring
 * cells.
 */
using UnityEngine;

namespace Rebellion
{
    public class CubeMeshTexture : MonoBehaviour
    {
        public SortingLayer SortingLayer;
        public int SortingOrder;
        private void OnEnable()
        {
            var renderer = GetComponent<Renderer>();
            // MeshFilter.mesh returns this object's own mesh instance, so the new UVs do not
            // change the shared asset.
            var mesh = GetComponent<MeshFilter>().mesh;

            // The mesh needs at least 24 vertices for the indices below. Any extra entries stay at
            // (0, 0).
            Vector2[] uv_1 = new Vector2[mesh.vertices.Length];

            //雪碧图框
            uv_1[0] = new Vector2(0.0f, 0.0f);//渲染位置
            uv_1[1] = new Vector2(0.333f, 0.0f);
            uv_1[2] = new Vector2(0.0f, 0.333f);
            uv_1[3] = new Vector2(0.333f, 0.333f);
            uv_1[4] = new Vector2(0.334f, 0.333f);
            uv_1[5] = new Vector2(0.666f, 0.333f);
            // Indices 4, 5, 8 and 9 share the middle cell of the bottom row; 6, 7, 10 and 11 take
            // the right cell.
            uv_1[8] = new Vector2(0.334f, 0.0f);
            uv_1[9] = new Vector2(0.666f, 0.0f);
            uv_1[6] = new Vector2(1.0f, 0.0f);
            uv_1[7] = new Vector2(0.667f, 0.0f);
            uv_1[10] = new Vector2(1.0f, 0.333f);
            uv_1[11] = new Vector2(0.667f, 0.333f);
            // Indices 12 to 23 cover the three cells of the middle row, from 0.334 to 0.666 on v.
            uv_1[12] = new Vector2(0.0f, 0.334f);
            uv_1[13] = new Vector2(0.0f, 0.666f);
            uv_1[14] = new Vector2(0.333f, 0.666f);
            uv_1[15] = new Vector2(0.333f, 0.334f);
            uv_1[16] = new Vector2(0.334f, 0.334f);
            uv_1[17] = new Vector2(0.334f, 0.666f);
            uv_1[18] = new Vector2(0.666f, 0.666f);
            uv_1[19] = new Vector2(0.666f, 0.334f);
            uv_1[20] = new Vector2(0.667f, 0.334f);
            uv_1[21] = new Vector2(0.667f, 0.666f);
            uv_1[22] = new Vector2(1.0f, 0.666f);
            uv_1[23] = new Vector2(1.0f, 0.334f);
            mesh.uv = uv_1;
        }
    }
}

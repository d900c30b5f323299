/*
 * A UI mesh effect that replaces its Graphic's mesh with a batch of single-colored rectangles.
 * SetVert builds vertex, color, UV and index arrays, and ClearVert drops them. Both mark the
 * graphic dirty so ModifyMesh runs again. When there are no arrays, ModifyMesh leaves the mesh
 * untouched.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Graphic))]
public class MapGraphic : BaseMeshEffect
{
	Vector2[] vertices;

	Color[] colors;

	Vector2[] uvs;

	int[] indices;


	public Graphic GetGraphic()
	{
		return graphic;
	}

	public void ClearVert()
	{
		vertices = null;
		colors = null;
		uvs = null;
		indices = null;
		graphic.SetVerticesDirty();
	}

	/// <summary>
	/// rectColors needs at least as many entries as rects, because each rect reads the color at its
	/// own index.
	/// </summary>
	public void SetVert(Rect[] rects, Color[] rectColors)
	{
		vertices = new Vector2[4 * rects.Length];
		colors = new Color[4 * rects.Length];
		uvs = new Vector2[4 * rects.Length];
		indices = new int[6 * rects.Length];

		for (int i = 0; i < rects.Length; i++)
		{
			Rect rect = rects[i];
			vertices[i * 4] = rect.min;
			vertices[i * 4 + 1] = new Vector2(rect.xMax, rect.yMin);
			vertices[i * 4 + 2] = rect.max;
			vertices[i * 4 + 3] = new Vector2(rect.xMin, rect.yMax);

			colors[i * 4] = rectColors[i];
			colors[i * 4 + 1] = rectColors[i];
			colors[i * 4 + 2] = rectColors[i];
			colors[i * 4 + 3] = rectColors[i];

			uvs[i * 4] = Vector2.zero;
			uvs[i * 4 + 1] = Vector2.right;
			uvs[i * 4 + 2] = Vector2.one;
			uvs[i * 4 + 3] = Vector2.up;

			// Each rect becomes two triangles, (0,1,2) and (0,2,3), offset by 4*i. For example,
			// rect 1 uses vertices 4,5,6 and 4,6,7.
			indices[i * 6] = i * 4;
			indices[i * 6 + 1] = i * 4 + 1;
			indices[i * 6 + 2] = i * 4 + 2;
			indices[i * 6 + 3] = i * 4;
			indices[i * 6 + 4] = i * 4 + 2;
			indices[i * 6 + 5] = i * 4 + 3;
		}
		graphic.SetVerticesDirty();
	}

	public override void ModifyMesh(VertexHelper vh)
	{
		if (vertices == null)
		{
			return;
		}

		vh.Clear();

		for (int i = 0; i < vertices.Length; i++)
		{
			vh.AddVert(vertices[i], colors[i], uvs[i]);
		}

		for (int j = 0; j < indices.Length; j+=3)
		{
			vh.AddTriangle(indices[j], indices[j + 1], indices[j + 2]);
		}
	}
}

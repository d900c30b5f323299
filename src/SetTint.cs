/*
 * Applies a tint color to the renderer whenever the component is enabled or edited in the
 * Inspector. Sprite renderers get the color directly. Other renderers get it as _Color through a
 * property block, which leaves the shared material unchanged.
 */
using UnityEngine;

public class SetTint : MonoBehaviour
{
	public Color color = Color.white;

	void OnValidate()
	{
		var r = GetComponent<Renderer>();
		if (r as SpriteRenderer)
		{
			(r as SpriteRenderer).color = color;
		}
		else
		{
			MaterialPropertyBlock mtlPB = new MaterialPropertyBlock();
			mtlPB.SetColor("_Color", color);
			r.SetPropertyBlock(mtlPB);
		}
	}

	void OnEnable()
	{
		var r = GetComponent<Renderer>();
		if (r as SpriteRenderer)
		{
			(r as SpriteRenderer).color = color;
		}
		else
		{
			MaterialPropertyBlock mtlPB = new MaterialPropertyBlock();
			mtlPB.SetColor("_Color", color);
			r.SetPropertyBlock(mtlPB);
		}
	}

	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{

	}
}

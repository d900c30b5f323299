/*
 * Every Interval seconds, regenerates a curve from Begin to End with PathUtility.GenerateCurve and
 * draws it on the LineRenderer. The line's start and end colors then tween from the Color1/Color2
 * pair to the Color3/Color4 pair.
 */
using UnityEngine;
using System.Collections;
using Rebellion;
using DG.Tweening;

[RequireComponent(typeof(LineRenderer))]
public class TestLightnighBolt : MonoBehaviour
{
    public Vector2 Begin = Vector2.zero;
    public Vector2 End = Vector2.one * 10;
    public float Sway = 10;
    public int VertCount = 10;
    public float Interval = 1;

    public Color Color1;
    public Color Color2;
    public Color Color3;
    public Color Color4;

    LineRenderer lineRenderer;


	// Use this for initialization
	void Start()
    {
        lineRenderer = GetComponent<LineRenderer>();
        StartCoroutine(FlashBolt());
    }

    IEnumerator FlashBolt()
    {
        while (true)
        {
            Vector3[] verts = new Vector3[VertCount];
            Rebellion.PathUtility.GenerateCurve(Begin, End, Sway, ref verts, VertCount, false);
            lineRenderer.positionCount = VertCount;
            lineRenderer.SetPositions(verts);

            var c1 = new Color2(Color1, Color2);
            var c2 = new Color2(Color3, Color4);
            // The fade lasts 80% of the interval, so the final colors hold until the next redraw;
            // for example, an Interval of 1 gives a 0.8 s fade.
            lineRenderer.DOColor(c1, c2, Interval * 0.8f).SetEase(Ease.Linear);
            yield return new WaitForSeconds(Interval);
        }
    }
}

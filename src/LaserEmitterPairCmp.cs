/*
 * Holds an emitter's firing interval, its emission point found at Model/GunRotateCenter, and a
 * list of linked emitters. In the editor, validation makes links two-way, and gizmos draw them as
 * magenta lines between emission points.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class LaserEmitterPairCmp : MonoBehaviour
{
	/// <summary>
	/// 发射间隔
	/// </summary>
	public float Interval = 3;

	[HideInInspector]
	public Transform EmissionPoint;

	[Header("连接的激光发射器")]
	public List<LaserEmitterPairCmp> Links;

	[HideInInspector]
	public int CurLinkIndex = -1;

	float CDTime;


	void Awake()
	{
		InitEmissionPoint();
		CDTime = Interval;
	}

	void OnValidate()
	{
		if (Links != null)
		{
			CurLinkIndex = 0;

			foreach (var link in Links)
			{
				if (link.Links == null)
				{
					link.Links = new List<LaserEmitterPairCmp>();
				}
				// Adding this emitter to each linked emitter's list keeps links symmetric. The
				// existence check stops repeated validation from adding duplicates.
				if (!link.Links.Exists(other => other == this))
				{
					link.Links.Add(this);
				}
			}
		}
	}

	public void InitEmissionPoint()
	{
		EmissionPoint = transform.Find("Model/GunRotateCenter");
	}

	void OnDrawGizmos()
	{
		Gizmos.color = new Color(1, 0, 1);
		if (Links != null)
		{
			if (!EmissionPoint)
			{
				InitEmissionPoint();
			}
			foreach (var link in Links)
			{
				if (!link.EmissionPoint)
				{
					link.InitEmissionPoint();
				}
				Gizmos.DrawLine(EmissionPoint.position, link.EmissionPoint.position);
			}
		}
	}

}

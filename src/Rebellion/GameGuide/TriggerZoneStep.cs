/*
 * Places a circular trigger at a configured offset inside a map room and completes the step when a
 * hero unit touches it. The trigger instance comes from a TrashMan recycle bin that is created on
 * first use. The step listens on the trigger's enter, stay and exit events until a hero is
 * detected, then unsubscribes and despawns the trigger.
 */
using System.Globalization;
using KVLib;
using Rebellion.AssetBundles;
using UnityEngine;

namespace Rebellion.GameGuide
{
	public class TriggerZoneStep : GuideOperator
	{
		private int mapIndex;

		private Vector2 offset;

		private float diameter;

		private const string TriggerPrefabPath = "item/CircleTrigger";

		public TriggerZoneStep(KeyValue data)
			: base(data)
		{
			global::KVLib.KeyValue keyValue = data["MapIndex"];
			mapIndex = keyValue.GetInt();
			keyValue = data["Position"];
			// Position is "x,y", for example "1.5,-2" gives (1.5, -2). With fewer than two parts,
			// indexing throws. float.Parse uses the invariant culture.
			string[] array = keyValue.Value.Split(',');
			offset = new Vector2(float.Parse(array[0], CultureInfo.InvariantCulture), float.Parse(array[1], CultureInfo.InvariantCulture));
			keyValue = data["Diameter"];
			diameter = keyValue.GetFloat();
		}

		public override void Execute()
		{
			// World position is the room tilemap's position plus the offset; a tilemap at (10, 5)
			// with offset (1.5, -2) gives (11.5, 3).
			Vector2 vector = MapSystem.Instance2.Maps.GetRoom(mapIndex).Tilemap.transform.position + (Vector3)offset;
			TrashManRecycleBin trashManRecycleBin = TrashMan.recycleBinForGameObjectName(TriggerPrefabPath);
			// The bin is registered once, so later steps reuse pooled instances instead of loading
			// the asset again.
			if (trashManRecycleBin == null)
			{
				trashManRecycleBin = new TrashManRecycleBin(AssetBundleManager.LoadAsset<GameObject>(TriggerPrefabPath), TriggerPrefabPath);
				TrashMan.manageRecycleBin(trashManRecycleBin);
			}
			GameObject gameObject = trashManRecycleBin.TakeInstance();
			gameObject.SetActive(true);
			gameObject.transform.parent = MapSystem.Instance2.MapParent.transform;
			gameObject.transform.position = vector;
			// The collider takes a radius, so a Diameter of 3 gives 1.5.
			gameObject.GetComponent<CircleCollider2D>().radius = diameter / 2f;
			TriggerEventDetector triggerEventDetector = gameObject.GetComponent<TriggerEventDetector>();
			TriggerEventDetector triggerEventDetector2 = triggerEventDetector;
			// Stay is included so that a hero already inside when the zone appears still completes
			// the step.
			triggerEventDetector2.TriggerEntered += OnTriggerEvent;
			TriggerEventDetector triggerEventDetector3 = triggerEventDetector;
			triggerEventDetector3.TriggerStayed += OnTriggerEvent;
			TriggerEventDetector triggerEventDetector4 = triggerEventDetector;
			triggerEventDetector4.TriggerExited += OnTriggerEvent;
		}

		private void OnTriggerEvent(TriggerEventDetector detector, Collider2D other)
		{
			UnitController componentInParent = other.GetComponentInParent<UnitController>();
			// Colliders with no UnitController in their parents, or belonging to non-hero units,
			// are ignored.
			if ((bool)componentInParent && componentInParent.Data.Kind == UnitKind2.Hero)
			{
				Complete();
				// Unsubscribing all three events right away keeps repeated stay events from
				// completing the step again.
				TriggerEventDetector triggerEventDetector = detector;
				triggerEventDetector.TriggerEntered -= OnTriggerEvent;
				TriggerEventDetector triggerEventDetector2 = detector;
				triggerEventDetector2.TriggerStayed -= OnTriggerEvent;
				TriggerEventDetector triggerEventDetector3 = detector;
				triggerEventDetector3.TriggerExited -= OnTriggerEvent;
				TrashMan.despawn(detector.gameObject);
			}
		}
	}
}

/*
 * Holds one binding as plain public data: an Id, a GameMode target, a Rank and a Weight. All four
 * are set by the constructor and can be changed later.
 */
using BehaviorDesigner.Runtime;
using Newtonsoft.Json;
using Rebellion.AssetBundles;
using Promises;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.Profiling;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using DG.Tweening;
using System.Runtime.CompilerServices;

namespace Rebellion {
	public class SlotBinding {
		public int Id;
		public GameMode Target;
		public int Rank;
		public int Weight;
		public SlotBinding(int id, GameMode target, int rank, int weight) {
			Id = id;
			Target = target;
			Rank = rank;
			Weight = weight;
		}
	}


}

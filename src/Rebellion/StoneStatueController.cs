/*
 * Runs a stone statue boss that drives three organs (the body and two hands) through shuffled
 * ability queues. Update hands each idle organ the next ability id from its own queue, and clears
 * that organ's handle when the ability's promise completes. When a queue is empty it is refilled
 * from the value arrays of the current phase. SetPhase only advances to the next phase, clearing
 * the queues so that the next refill uses the new phase's arrays. Wakeup must resolve before
 * Update acts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Promises;

namespace Rebellion{
	[RequireComponent(typeof(HealthCmp))]
	public class StoneStatueController : BossController{ // 3次转换阶段
		public GameObject StonePrefab; 	// 石块
		public GameObject BoomEffectPrefab;

		[HideInInspector]
		public HealthCmp Health;
		public int phase;	// 转换阶段
		private int m_DeadHand;		// 死亡手部数量
		private Rect m_MoveSpace;


		private TrashManRecycleBin m_LaserPoolCmp;
		private TrashManRecycleBin m_BoomEffectPoolCmp;


		public Rect LeftHandMoveSpace;	// 左手移动范围
		public Rect RightHandMoveSpace;	// 右手移动范围

        public override Health2 Stats => Health.UnitData;

        protected override void Awake(){
			base.Awake();
			// Slots are body, left hand, right hand, then ball; any hand whose HandType is not
			// Left goes to slot 2, and a later hand of the same side overwrites an earlier one.
			Organs = new AbstractBossOrganController[4];
			Organs[0] = GetComponentInChildren<StoneStatueBodyController>();
			foreach(StoneStatueHandController item in GetComponentsInChildren<StoneStatueHandController>()){
				if (item.HandType == HandSide.Left){
					Organs[1] = item;
				}
				else{
					Organs[2] = item;
				}
			}
			Organs[3] = GetComponentInChildren<StoneStatueBallController>();

			AbilityGroups = new int[2][];
			AbilityGroups[0] = new int[1]{0};
			AbilityGroups[1] = new int[1]{1};
			Health=GetComponent<HealthCmp>();
		}

		protected override void Start(){
            base.Start();
			// Starts at the left rect's corner with double its width, e.g. left rect (-4,0,4,3)
			// gives (-4,0,8,3).
			m_MoveSpace = new Rect(LeftHandMoveSpace.min.x,LeftHandMoveSpace.min.y,LeftHandMoveSpace.width*2,LeftHandMoveSpace.height);
		}
	
		public Rect GetMoveSpace(){
			return m_MoveSpace;
		}

		/// <summary>
		/// Each refill enqueues every value of the phase's array once, in shuffled order, so in
		/// phase 1 the queue gets some order of 1, 2 and 3; a phase outside 0 to 2 enqueues
		/// nothing.
		/// </summary>
		private void phase0_ActionQueue(Queue<int> queue){
			if (phase == 0){
				global::Utils.RandomHelper.Shuffle(phase0_Value);
				for (int i = 0; i < phase0_Value.Length; i++){
					queue.Enqueue(phase0_Value[i]);
				}
			}
			else if (phase == 1){
				global::Utils.RandomHelper.Shuffle(phase1_Value);
				for (int i = 0; i < phase1_Value.Length; i++){
					queue.Enqueue(phase1_Value[i]);
				}
			}
			else if (phase == 2){
				global::Utils.RandomHelper.Shuffle(phase2_Value);
				for (int i = 0; i < phase2_Value.Length; i++){
					queue.Enqueue(phase2_Value[i]);
				}
			}
		}
		private void phase1_ActionQueue(Queue<int> queue){
			if (phase == 0){
				global::Utils.RandomHelper.Shuffle(phase1_0);
				for (int i = 0; i < phase1_0.Length; i++){
					queue.Enqueue(phase1_0[i]);
				}
			}
			else if (phase == 1){
				global::Utils.RandomHelper.Shuffle(phase1_1);
				for (int i = 0; i < phase1_1.Length; i++){
					queue.Enqueue(phase1_1[i]);
				}
			}
			else if (phase == 2){
				global::Utils.RandomHelper.Shuffle(phase1_2);
				for (int i = 0; i < phase1_2.Length; i++){
					queue.Enqueue(phase1_2[i]);
				}
			}
		}

		
		void Update(){
            if (Dead||!IsAwake) {
                return;
            }
			// The body also waits while a phase change plays; its handle being null means its last
			// ability finished.
			if (!(OrganList[0].Unit.Controller.Data.IsActive)&&!m_ChangePhaseFlag&&m_bodyHandle==null) {
				// Body uses phase1_0/1/2: phase 1 always gives 2, and phase 2 gives 3 and 4 in
				// random order.
				if (phase1_ActionIndex1.Count==0){
					phase1_ActionQueue(phase1_ActionIndex1);
				}
				int phase1_ActionIndex1_Value=phase1_ActionIndex1.Dequeue();
				m_bodyHandle=OrganList[0].UseAbility(phase1_ActionIndex1_Value);
				Debug.Log("use ability:"+phase1_ActionIndex1_Value);
                m_bodyHandle.WhenDone(delegate
                {
                    m_bodyHandle = null;
                });
			}
			if (!(OrganList[1].Unit.Controller.Data.IsActive)&&m_rightHandle==null) {
				if (phase0_ActionIndex.Count==0){
					phase0_ActionQueue(phase0_ActionIndex);
				}
				int phase0_ActionIndex_Value=phase0_ActionIndex.Dequeue();
				m_rightHandle=OrganList[1].UseAbility(phase0_ActionIndex_Value);
				m_rightHandle.WhenDone(delegate {
                    m_rightHandle = null;
                });
			}
			// This hand has its own queue but refills from the same phase arrays as the other
			// hand, so the two draw independently shuffled orders.
			if (!(OrganList[2].Unit.Controller.Data.IsActive)&&m_leftHandle==null) {
				if (phase1_ActionIndex.Count==0){
					phase0_ActionQueue(phase1_ActionIndex);
				}
				int phase1_ActionIndex_Value=phase1_ActionIndex.Dequeue();
				m_leftHandle=OrganList[2].UseAbility(phase1_ActionIndex_Value);
				m_leftHandle.WhenDone(delegate {
                    m_leftHandle = null;
                });
			}
		}

        public override Promises.IPromise2 Wakeup() {
            Promises.Promise promise = new Promises.Promise();
            Debug.Log("wake up");
            CameraController.Instance.Shake(0.2f, 0, 30, 2, CameraController.ShakeType.Displace);
            // IsAwake turns true only after the two-second delay, while the laser setup and Undead
            // state below apply at once.
            StartCoroutine(CoroutineExtensions.YieldDelay(this, 2f, delegate {
                IsAwake = true;
                promise.Resolve();
            }));
            (Organs[0] as StoneStatueBodyController).InitLaser();
            Unit.Controller.SetState(UnitState2.Undead);
            return promise;
        }


		void OnDrawGizmosSelected(){
			Gizmos.matrix=transform.localToWorldMatrix;
			Gizmos.color=Color.green;
			Gizmos.DrawWireCube(LeftHandMoveSpace.center,LeftHandMoveSpace.size);
			Gizmos.DrawWireCube(RightHandMoveSpace.center,RightHandMoveSpace.size);
		}
		protected override void HandleDeath(Unit2 killer) {
			base.HandleDeath(killer);

			Vector3 pos = transform.position;
			pos.z = -1;
			// Z is forced to -1 for the drop position.
			DropItem(pos, new Vector3(0,-8,-20),15, 5);

			foreach (AbstractBossOrganController item in Organs){
				// Every organ is killed along with the boss.
				item.Die2.Die(null, null, true);
			}
			if (BossMessageUI.Instance)
			{
				// Health is zeroed before the UI update so that the boss message shows an empty
				// bar.
				Health.UnitData.Current=0;
				BossMessageUI.Instance.SetBossMessage(Health.UnitData, false, 0);
			}
			Debug.LogError("石头人死亡!");
		}
		public override void InitSettings() {
			Map.IsMapVisible = false;
		}
		public Rect GetMoveSpaceInWorld(HandSide type)
		{
			Rect baseSpace = (type == HandSide.Left) ? LeftHandMoveSpace : RightHandMoveSpace;
			// Only translation is applied, unlike the gizmo, which uses the full local-to-world
			// matrix.
			baseSpace.position += (Vector2)this.transform.position;
			return baseSpace;
		}
		public override Vector3 OriginPosition()
		{
			return Organs[0].transform.position;
		}

		public void SetPhase(int ActionPhase){
			// Requests to the current phase, to skip a phase or to go back are ignored.
			if (ActionPhase!=phase) {
				if (ActionPhase==phase+1) {
					m_ChangePhaseFlag=true;
					StoneStatueBodyController body=Organs[0] as StoneStatueBodyController;
					body.Invincible(true);
					body.Stop();
					// Emptying the queues makes the next refill take the new phase's arrays; the
					// hand handles are kept, so running hand abilities finish.
					phase0_ActionIndex.Clear();
					phase1_ActionIndex.Clear();
					phase1_ActionIndex1.Clear();
					m_bodyHandle=null;

					phase=ActionPhase;
                    // The Undead state is kept through phases 0 and 1 and removed only on reaching
                    // phase 2.
                    if (phase!=2) {
                        Unit.Controller.SetState(UnitState2.Undead);
                    }
                    else {
						Unit.Controller.ResetState(UnitState2.Undead);
					}
					// The body stays out of the action loop until this animation's callback clears
					// the flag.
					body.PlayWudi(delegate {
						m_ChangePhaseFlag=false;
					});
					StartCoroutine(DelaySetUnundead(body));
				}
			}
		}
		/// <summary>
		/// Ends the body's invincibility four seconds after a phase change.
		/// </summary>
		IEnumerator DelaySetUnundead(StoneStatueBodyController m_Body){
			yield return new WaitForSeconds(4f);
			m_Body.Invincible(false);
		}
        protected override bool TryHandleDrop(Vector2 pos, Vector3 offset)
        {
			// The weapon 10111 is dropped only if the filter returns it; returning true marks the
			// drop as handled.
			if (Singleton<NpcChoicePool>.Instance.FilterUnlocked(new int[]{10111}).Length!=0) {
				MapSystem.Instance2.DropItemManager.DropWeapon(10111,1,3,pos,offset);
				return true;
			}
			return false;
        }




		public void HandDie(int index){
			m_DeadHand++;

			// The first hand death plays one sound; every later one plays the other.
			if (m_DeadHand==1) {
				Singleton<SoundManager>.Instance.PlaySound(55004, false);

			} else {
				Singleton<SoundManager>.Instance.PlaySound(55005, false);
            }

			
		}

		
		/// <summary>
		/// These are refilled lazily by Update and cleared by SetPhase.
		/// </summary>
		private Queue<int> phase0_ActionIndex=new Queue<int>();
		private Queue<int> phase1_ActionIndex=new Queue<int>();
		private Queue<int> phase1_ActionIndex1=new Queue<int>();

		int[] phase0_Value=new int[]{0};
		int[] phase1_Value=new int[]{1,2,3};
		int[] phase2_Value=new int[]{4,5,6};
		int[] phase1_0=new int[]{0,1};
		int[] phase1_1=new int[]{2};
		int[] phase1_2=new int[]{3,4};

		private bool m_ChangePhaseFlag;


        IPromise2 m_bodyHandle;
        IPromise2 m_leftHandle;
        IPromise2 m_rightHandle;
    }
}

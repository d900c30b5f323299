/*
 * Runs the hero unit. SetUnit builds its stat record from hero config and player progress, equips
 * the starting weapons and subscribes to level, stage and chapter events. The two SetSave
 * overloads, GetSave and GetArchive copy gold, health, armor, weapons, ornaments, tarot abilities
 * and the pet between the live unit and two save formats. Pickups go through a stack of registered
 * pickup targets and two PickUpItem overloads that act on the item kind. Each frame a stealth
 * timer hides a hero that stands still, and aim-target events move a lock marker and the camera.
 * SetUnit must run before the save and pickup calls, because they read the unit data and hero
 * config it stores.
 */
using UnityEngine;
using System.Collections.Generic;
using Rebellion.Abilities;
using Umeng;
using Rebellion.AssetBundles;
using Rebellion.Item;
using System;
using Utils;

namespace Rebellion
{
	/// <summary>
	/// Unity adds every listed component when this one is attached, so Awake can fetch them without
	/// null checks. HealthCmp, ExpressionCmp and BuffEffectCmp are not in the list, and only
	/// BuffEffectCmp is checked for presence before use.
	/// </summary>
	[RequireComponent(typeof(UnitModifierCmp))]
	[RequireComponent(typeof(AimTargetCmp))]
	[RequireComponent(typeof(UnitController))]
	[RequireComponent(typeof(HeroWeaponCmp))]
	[RequireComponent(typeof(InputCmp))]
	[RequireComponent(typeof(StateMachineCmp))]
	[RequireComponent(typeof(HeroInputCmp))]
	[RequireComponent(typeof(ModelSpineCmp))]
	[RequireComponent(typeof(MovementCmp))]
	[RequireComponent(typeof(AttackCmp))]
	[RequireComponent(typeof(DeathComponent))]
	[RequireComponent(typeof(UnitContactCmp))]
	[RequireComponent(typeof(GoldCmp))]
	[RequireComponent(typeof(AbilityCmp))]
	[RequireComponent(typeof(HeroHurtCmp))]
	[RequireComponent(typeof(ArmorCmp))]

	public sealed class HeroCmp : UnitComponent, IBulletTarget, IBulletEvents
	{
		/// <summary>
		/// Transform the camera follows while a target is found or lost. Awake sets it to this
		/// object's transform when it is left unassigned.
		/// </summary>
		public Transform CameraLookAt;

		private HeroWeaponCmp mHeroWeapon;
		private UnitModifierCmp mAbilityList;
		private AbilityCmp mAbilityCmp;
		private GoldCmp mGoldCmp;
		private HealthCmp mHealthCmp;
		private ExpressionCmp mExpressionCmp;
		private BuffEffectCmp mBuffEffectCmp;
		private AimTargetCmp mAimTargetCmp;
		private ArmorCmp mArmorCmp;

		/// <summary>
		/// Static hero config cached by SetUnit. Later stat, ability and mass lookups index its
		/// arrays.
		/// </summary>
		private HeroData mData;
		/// <summary>
		/// Fallback gun built in SetUnit but not equipped there. Ammo code treats a hand weapon
		/// that matches it as the temporary weapon to drop.
		/// </summary>
		private GunItem mDefaultWeapon;
		/// <summary>
		/// Pet unit. It is replaced only through the HeroUnit setter.
		/// </summary>
		private Unit2 mPet;
		/// <summary>
		/// While true, RegisterPickUpEvent ignores new targets. Targets that are already registered
		/// stay pickable.
		/// </summary>
		private bool mInputLocked = false;

		private FollowTarget mLookAtTarget;

		private Rigidbody2D mRigidBody;
		private ModelSpineCmp mModel;
		/// <summary>
		/// Seconds spent standing still outside stealth. Moving resets it to 0.
		/// </summary>
		private float mStandTime;
		/// <summary>
		/// Seconds spent inside stealth. UpdateBreakOut compares it against mMaxStealthTime.
		/// </summary>
		private float mStealthTime;
		/// <summary>
		/// Kept so OnDestroy can find the same player hero record and unsubscribe OnLevelChanged.
		/// </summary>
		private int mHeroId;

		/// <summary>
		/// Raised with HeroState.Pickup each time a target registers, and with HeroState.Normal
		/// when the last target unregisters.
		/// </summary>
		public event System.Action<HeroState> PickupStateChanged;

		public Unit2 HeroUnit
		{
			get
			{
				return mPet;
			}
			// Before the new pet is stored, the old one is killed and despawned with no delay. The
			// new pet gets this hero's unit data as owner, and the hero's modifiers are told about
			// it.
			set
			{
				if (mPet != null)
				{
					mPet.GetSceneComponent<DeathComponent>().Die(null, null, true);
					TrashMan.despawnAfterDelay(mPet.GetController().gameObject, 0f);
				}
				mPet = value;
				if (mPet != null)
				{
					mPet.GetController().Owner = controller.Data;
					AddAbilityToOwner(mPet);
				}
			}
		}

		public bool IsPickupLocked
		{
			get
			{
				return mInputLocked;
			}

			set
			{
				mInputLocked = value;
			}
		}

		protected override void Awake()
		{
			// base.Awake runs first so inherited setup, such as the controller reference used
			// later, is in place before components are cached.
			base.Awake();

			mHeroWeapon = base.GetComponent<HeroWeaponCmp>();

			mAbilityList = base.GetComponent<UnitModifierCmp>();
			mAbilityCmp = GetComponent<AbilityCmp>();
			mGoldCmp = GetComponent<GoldCmp>();
			mHealthCmp = GetComponent<HealthCmp>();
			mArmorCmp = GetComponent<ArmorCmp>();
			mExpressionCmp = GetComponent<ExpressionCmp>();
			mBuffEffectCmp = GetComponent<BuffEffectCmp>();
			mAimTargetCmp = GetComponent<AimTargetCmp>();
			// These four subscriptions live as long as this object. OnDestroy does not remove
			// them.
			mAimTargetCmp.FindTargetEvent += OnFindTarget;
			mAimTargetCmp.LoseTargetEvent += OnLoseTarget;
			mHeroWeapon.EquipWeaponEvent += OnEquipWeapon;
			mHeroWeapon.UnEquipWeaponEvent += OnUnEquipWeapon;

			if(!CameraLookAt)
			{
				CameraLookAt = transform;
			}
			mRigidBody = GetComponent<Rigidbody2D>();
            mModel = GetComponent<ModelSpineCmp>();
		}

		/// <summary>
		/// Builds the unit record from config at index 0 of each per-level stat array, so those
		/// arrays must not be empty. Player-hero data adds level-based parts only when the player
		/// hero exists. Any exception is logged and swallowed, so a failure partway leaves the hero
		/// half set up.
		/// </summary>
		public void SetUnit( int heroId, UnitKind unitKind )
		{
			try
			{ 
            mHeroId = heroId;
			HeroData heroData = ConfigManager.Instance.GetHeroData( heroId );
			mData = heroData;
			// When this is null, level, hero abilities and level abilities are skipped, but the
			// hero is still built with base stats.
			HeroData2 playerHero = ModuleLocator.Get<PlayerData>().FindHeroById( heroId );
            Unit2 heroInstanceData = new Unit2( heroId, UnitKind2.Hero, unitKind );
			if (playerHero == null)
			{
				Debug.LogError("playerHero is null:" + heroId);
			}
			else
			{
				heroInstanceData.AddComponent( new SingleStat(playerHero.Level) );

				// Unsubscribed in OnDestroy through mHeroId.
				playerHero.OnLevelChanged += OnLevelChanged;
			}

			// The starting speed uses entry 0. UpdateMovementProperty later indexes by the saved
			// hero level instead.
			float movementSpeed = PlayerProfile.Instance.ApplySpeedBonus( heroData.MovementSpeed[0] );
			heroInstanceData.AddComponent( new Speed2( movementSpeed ) );

			// Like ChapterCleared below, this handler is removed in OnDestroy, but only when the
			// singleton still exists.
			PlayerProfile.Instance.OnStageAdvanced += UpdateMovementProperty;
            heroInstanceData.AddComponent( new HeroDataHolder( heroData ) );

			heroInstanceData.AddComponent(new Health2( heroData.Health[0] ));
			heroInstanceData.AddComponent( new ArmorStats( heroData.Armor[0] ) );
			heroInstanceData.AddComponent( new ArmorTempStats( 0 ) );

			heroInstanceData.AddComponent( new CritStats(heroData.CritChance[0], 200 ) );
			heroInstanceData.AddComponent( new PrimaryStats( 0 ) );
			heroInstanceData.AddComponent( new SecondaryStats( 0 ) );
			heroInstanceData.AddComponent( new ExtendedStats( 0 ) );
			heroInstanceData.AddComponent( new ReserveStats( 0 ) );
			heroInstanceData.AddComponent( new StunStats( 0 ) );
			heroInstanceData.AddComponent( new ScaleStats( heroData.DriftAngle ) );
			heroInstanceData.AddComponent( new GoldStat( 0 ) );
			heroInstanceData.AddComponent( new Damage2( 0f ) );

			heroInstanceData.AddComponent( new DamageAlleviation2());
            heroInstanceData.AddComponent(new DamageReduction());
            heroInstanceData.AddComponent( new NotifyingStat2( 0 ) );
			heroInstanceData.AddComponent( new MultiplierStat(10.0f) );
            heroInstanceData.AddComponent( new AttackSpeedStat(1.0f) );
            heroInstanceData.AddComponent(new HeadShotStats());
            heroInstanceData.AddComponent(new BodyDamage(1f));
            heroInstanceData.AddComponent(new SummonDamage2(1f));
            // Every stat component added above is present when Init runs. ZeroFloatStat is added
            // to the record only after Init and after abilities are attached.
            controller.Init( heroInstanceData );
			
			if (playerHero != null)
			{
				AddHeroAbilities(playerHero);
			}

			
			if (playerHero != null)
			{
				// Passing 2 as the old level grants every level ability up to the current level.
				// For example, level 4 grants LevelAbilities[0] through [2], and level 1 grants
				// none.
				AddLevelAbilities(2, playerHero.Level);
			}
            heroInstanceData.AddComponent(new ZeroFloatStat(1f));

            for ( int i = 0; i < heroData.Weapon.Length; ++i )
            {
                // Each configured starting weapon is picked up at quantity 1, white quality and
                // three empty property slots, in config order.
                mHeroWeapon.PickupWeapon( heroData.Weapon[i], 1, ItemQuality.white, new KVLib.KeyValue[3] );
            }
            // Damage and attack speed are recomputed after weapons and abilities are attached, so
            // their bonuses are included.
            controller.UpdateProperty(StatType.Damage);
			controller.UpdateProperty(StatType.AttackSpeed);

            // The fallback gun is built from GameConfig.ConfigInt10 and cast to GunData. It loads
            // its own abilities here, once per SetUnit.
            WeaponData defaultWeaponData = ConfigManager.Instance.GetWeaponData(GameConfig.ConfigInt10);
			mDefaultWeapon = new GunItem(defaultWeaponData as GunData, 1, ItemQuality.white, 0);
			mDefaultWeapon.LoadIntrinsicAbilities();

            GameController.Instance.ChapterCleared += OnClearChapter;

			Rigidbody2D rigid = GetComponent<Rigidbody2D>();
			// The body's mass is set from hero config only when a Rigidbody2D is present.
			if (rigid)
          	  {
				rigid.mass = mData.Mass;
            }
			}
			catch (Exception ex)
			{
				Debug.LogError(ex.ToString() + "," + ex.StackTrace);
			}
		}

		/// <summary>
		/// Restores an older-format save into the unit built by SetUnit. Health and armor values
		/// are written directly, without recomputing properties, and weapons are rebuilt in saved
		/// order after Clear.
		/// </summary>
		public void SetSave( DataBundle archive )
		{
			Unit2 heroInstanceData = controller.Data;

            heroInstanceData.FindComponent<GoldStat>().Value = archive.mGold;
			
			// Health2.Armor holds the base max health. GetSave writes the same field back out as
			// mBaseMaxHealth, so the round trip keeps it.
			heroInstanceData.FindComponent<Health2>().Armor = archive.mBaseMaxHealth;
			heroInstanceData.FindComponent<Health2>().Max = archive.mMaxHealth;
			heroInstanceData.FindComponent<Health2>().Current = archive.mHealth;

			heroInstanceData.FindComponent<ArmorStats>().BaseArmor = archive.mBaseMaxArmor;
			heroInstanceData.FindComponent<ArmorStats>().MaxArmor = archive.mMaxArmor;
			heroInstanceData.FindComponent<ArmorStats>().ArmorValue = archive.mArmor;

			PlayerProfile.Instance.GetHero( heroInstanceData.Rank );

			// Clearing first makes the saved list replace the starting weapons from SetUnit
			// instead of adding to them.
			mHeroWeapon.Clear();
			for ( int i = 0; i < archive.mWeapons.Count; ++i )
			{
				mHeroWeapon.PickupWeapon( archive.mWeapons[i] );
			}

			if (archive.mTarots != null)
			{
				for (int i = 0; i < archive.mTarots.Names.Length; ++i)
				{
					// AddTarot still enforces MaxTarotNum and sends an analytics event for each
					// restored tarot.
					AddTarot( archive.mTarots.Names[i] );
				}
			}

			if (mHeroWeapon.HasEquipOrnament())
			{
				// Any equipped ornament is removed before saved ones are added, so they do not
				// stack on top of existing ones.
				mHeroWeapon.DestoryOrnament();
			}
			if (archive.mOrnaments != null)
			{
				for (int i = 0; i < archive.mOrnaments.Count; ++i)
				{
                    // The list position i is passed as the slot index.
                    mHeroWeapon.PickUpOrnament(archive.mOrnaments[i], i);
				}
			}
		}

		/// <summary>
		/// Same restore as the DataBundle overload for the newer HeroArchive format. It also
		/// restores temporary armor. The pet in the archive is not read here.
		/// </summary>
		public void SetSave(HeroArchive archive)
		{
			Unit2 heroInstanceData = controller.Data;

			heroInstanceData.FindComponent<GoldStat>().Value = archive.Gold;

			heroInstanceData.FindComponent<Health2>().Armor = archive.BaseMaxHealth;
			heroInstanceData.FindComponent<Health2>().Max = archive.MaxHealth;
			heroInstanceData.FindComponent<Health2>().Current = archive.Health;

			heroInstanceData.FindComponent<ArmorStats>().BaseArmor = archive.BaseMaxArmor;
			heroInstanceData.FindComponent<ArmorStats>().MaxArmor = archive.MaxArmor;
			heroInstanceData.FindComponent<ArmorStats>().ArmorValue = archive.Armor;
			heroInstanceData.FindComponent<ArmorTempStats>().TempArmorValue = archive.TempArmor;

			PlayerProfile.Instance.GetHero(heroInstanceData.Rank);

			mHeroWeapon.Clear();
			for (int i = 0; i < archive.Weapons.Count; ++i)
			{
				mHeroWeapon.PickupWeapon(archive.Weapons[i]);
			}

			if (archive.Tarots != null)
			{
				for (int i = 0; i < archive.Tarots.Count; ++i)
				{
					AddTarot(archive.Tarots[i].Ability);
				}
			}

			if (mHeroWeapon.HasEquipOrnament())
			{
				mHeroWeapon.DestoryOrnament();
			}
			if (archive.Ornaments != null)
			{
				for (int i = 0; i < archive.Ornaments.Count; ++i)
				{
					mHeroWeapon.PickUpOrnament(archive.Ornaments[i], i);
				}
			}
		}

        /// <summary>
        /// Runs when the stage advances. Speed is read from MovementSpeed at the saved hero level,
        /// so that array must have an entry for every level. For example, level 3 reads
        /// MovementSpeed[3], which gets the speed bonus and is then recomputed.
        /// </summary>
        private void UpdateMovementProperty()
        {
            Speed2 movementSpeed = controller.Data.FindComponent<Speed2>();
			HeroSaveData modifyGroup = PlayerProfile.Instance.GetHero( controller.Data.Rank );
			movementSpeed.Base = PlayerProfile.Instance.ApplySpeedBonus(mData.MovementSpeed[modifyGroup.Level]);
			controller.UpdateProperty( StatType.MovementSpeed );
        }

        /// <summary>
        /// Passing newLevel twice grants only the ability at index newLevel - 2. For example,
        /// reaching level 5 adds LevelAbilities[3].
        /// </summary>
        private void OnLevelChanged( int newLevel )
		{
			SingleStat levelData = controller.GetProperty< SingleStat >();
			levelData.Value = newLevel;

			AddLevelAbilities(newLevel, newLevel);
		}

		/// <summary>
		/// Weapons are listed with the hand weapon first, unless it is temporary, and then occupied
		/// backpack slots in slot order. SetSave re-picks them in that same order.
		/// </summary>
		public DataBundle GetSave()
		{
			Unit2 heroInstanceData = controller.Data;

			DataBundle archive = new DataBundle();
			archive.mHeroId = heroInstanceData.Rank;
			archive.mGold = heroInstanceData.FindComponent<GoldStat>().Value;
			archive.mHealth = heroInstanceData.FindComponent<Health2>().Current;
			archive.mMaxHealth = heroInstanceData.FindComponent<Health2>().Max;
			archive.mBaseMaxHealth = heroInstanceData.FindComponent<Health2>().Armor;
			archive.mArmor = heroInstanceData.FindComponent<ArmorStats>().ArmorValue;
			archive.mMaxArmor = heroInstanceData.FindComponent<ArmorStats>().MaxArmor;
			archive.mBaseMaxArmor = heroInstanceData.FindComponent<ArmorStats>().BaseArmor;
			archive.mDeadCount = GameController.Instance.DeathCount;
			archive.mRemainingLife = GameController.Instance.RemainingLife;

			HeroWeaponCmp heroWeapon = GetComponent<HeroWeaponCmp>();
			archive.mWeapons = new List<TagRecord>(2);
            if ( !heroWeapon.IsTemporaryWeapon )
            {
                WeaponItem hand = heroWeapon.GetWeapon( 0 );
                if (hand != null)
                {
                    archive.mWeapons.Add( hand.ToRecord() );
                }
			}

            for ( int i = 0; i < HeroWeaponCmp.BACKPACK_CAPACITY; ++i )
			{
                WeaponItem backWeapon = heroWeapon.GetBackpackWeapon( i );
                if ( backWeapon != null )
				{
                    archive.mWeapons.Add( backWeapon.ToRecord() );
				}
			}

            var ornaments = heroWeapon.GetOrnaments();
            if (ornaments != null)
            {
                // Only non-empty ornament slots are saved. Level and quality come from the first
                // item in the slot, and the count is the number of items.
                archive.mOrnaments = new List<CounterRecord>(ornaments.Length);
                foreach (var o in ornaments)
                {
                    if (o != null && o.Items.Count > 0)
                    {
                        archive.mOrnaments.Add(new CounterRecord
                        {
                            mOrnamentId = o.Slot,
                            mLevel = o.Items[0].Level,
                            mQuality = (int)o.Items[0].Quality,
                            mCount = o.Items.Count
                        });
                    }
                }
            }

            // Always written, even when no tarots are held, in which case Names is an empty array.
            archive.mTarots = new NameListRecord();
            archive.mTarots.Names = new string[mTarotList.Count];
			for( int i = 0; i < mTarotList.Count; ++i )
			{
				archive.mTarots.Names[i] = mTarotList[i];
			}
			return archive;
		}

		/// <summary>
		/// Builds the newer save format with the same rules as GetSave, plus temporary armor and
		/// the pet archive. When there is no pet, an error is logged and Pet is left unset.
		/// </summary>
		public HeroArchive GetArchive()
		{
			Unit2 heroInstanceData = controller.Data;

			HeroArchive archive = new HeroArchive();
			archive.HeroId = heroInstanceData.Rank;
			archive.Gold = heroInstanceData.FindComponent<GoldStat>().Value;
			archive.Health = heroInstanceData.FindComponent<Health2>().Current;
			archive.MaxHealth = heroInstanceData.FindComponent<Health2>().Max;
			archive.BaseMaxHealth = heroInstanceData.FindComponent<Health2>().Armor;
			archive.Armor = heroInstanceData.FindComponent<ArmorStats>().ArmorValue;
			archive.MaxArmor = heroInstanceData.FindComponent<ArmorStats>().MaxArmor;
			archive.BaseMaxArmor = heroInstanceData.FindComponent<ArmorStats>().BaseArmor;
			archive.TempArmor = heroInstanceData.FindComponent<ArmorTempStats>().TempArmorValue;
			archive.DeadCount = GameController.Instance.DeathCount;
			archive.RemainingLife = GameController.Instance.RemainingLife;

			HeroWeaponCmp heroWeapon = GetComponent<HeroWeaponCmp>();
			archive.Weapons = new List<HeroData3>(2);
			if (!heroWeapon.IsTemporaryWeapon)
			{
				WeaponItem hand = heroWeapon.GetWeapon(0);
				if (hand != null)
				{
					archive.Weapons.Add(hand.ToProto());
				}
			}

			for (int i = 0; i < HeroWeaponCmp.BACKPACK_CAPACITY; ++i)
			{
				WeaponItem backWeapon = heroWeapon.GetBackpackWeapon(i);
				if (backWeapon != null)
				{
					archive.Weapons.Add(backWeapon.ToProto());
				}
			}

			var ornaments = heroWeapon.GetOrnaments();
			if (ornaments != null)
			{
				archive.Ornaments = new List<OrnamentSaveData>(ornaments.Length);
				foreach (var o in ornaments)
				{
					if (o != null && o.Items.Count > 0)
					{
						archive.Ornaments.Add(new OrnamentSaveData
						{
							Id = o.Slot,
							Level = o.Items[0].Level,
							Quality = (int)o.Items[0].Quality,
							Count = o.Items.Count
						});
					}
				}
			}

			archive.Tarots = new List<AbilityEntry>(mTarotList.Count);
			for (int i = 0; i < mTarotList.Count; ++i)
			{
				AbilityEntry t = new AbilityEntry();
				t.Ability = mTarotList[i];
				archive.Tarots.Add(t);
			}

			if (HeroUnit != null)
			{
				PetComponent petCmp = HeroUnit.GetSceneComponent<PetComponent>();
				archive.Pet = petCmp.GetArchive();
			}
			else
			{
				Debug.LogError("Pet is null");
			}

			return archive;
		}

		/// <summary>
		/// Removes the level, chapter and stage subscriptions made in SetUnit. Each is guarded so
		/// teardown order, with singletons gone or the hero record missing, does not throw.
		/// </summary>
		private void OnDestroy()
		{
			Debug.Log("qingchu");
			if( ModuleLocator.Get<PlayerData>().FindHeroById( mHeroId ) != null )
			{
				ModuleLocator.Get<PlayerData>().FindHeroById( mHeroId ).OnLevelChanged -= OnLevelChanged;
			}
			if (GameController.Instance != null)
			{
				GameController.Instance.ChapterCleared -= OnClearChapter;
			}
			if (PlayerProfile.Instance != null)
			{
				PlayerProfile.Instance.OnStageAdvanced -= UpdateMovementProperty;
			}
		}

		/// <summary>
		/// Counts one hero death, saves statistics asynchronously, then starts a background save of
		/// progress.
		/// </summary>
		public void OnDead( Unit2 player, Unit2 killer )
        {
            GameStatistics stat = ModuleLocator.Get<GameStatistics>();
            stat.IncrementStat(StatType2.HeroDeathTimes, 1);
			stat.SaveAsync();

			ProgressStore sp = ModuleLocator.Get<ProgressStore>();
			sp.StartBackgroundSave();
		}

		/// <summary>
		/// Abilities[0] is always granted. Each unlocked slot index p maps to Abilities[p + 1], so
		/// with three abilities, slots 0 and 1 are valid and slot 2 is skipped with a warning. A
		/// missing key in the ability file throws from the dictionary indexer.
		/// </summary>
		private void AddHeroAbilities(HeroData2 playerHero)
		{
			if (string.IsNullOrEmpty(mData.AbilityFile))
			{
				return;
			}

			if (mData.Abilities == null || mData.Abilities.Length == 0)
			{
				return;
			}

			Dictionary<string, KVLib.KeyValue> abilityDict = ConfigManager.Instance.GetAbilities(mData.AbilityFile);
			string id = mData.Abilities[0];
			Ability3 ability = new Ability3(id, abilityDict[id], controller.Data, -1);
			mAbilityCmp.AddAbility(ability);
			CollectionManager mgr = ModuleLocator.Get<CollectionManager>();
			mgr.AddAbility(id);
			foreach (int passiveId in playerHero.UnlockedSlots)
			{
				if ((passiveId + 1) >= mData.Abilities.Length)
				{
					Debug.LogWarning("invalid passive index" + passiveId);
					continue;
				}
				id = mData.Abilities[passiveId + 1];
				ability = new Ability3( id, abilityDict[id], controller.Data, -1);
				mAbilityCmp.AddAbility(ability);
				mgr.AddAbility(id);
			}
		}

		/// <summary>
		/// Grants LevelAbilities[oldLevel - 2] through [newLevel - 2] at unit scope. An old level
		/// below 2 or a falling level grants nothing, and indexes past the array are skipped with a
		/// warning.
		/// </summary>
		private void AddLevelAbilities(int oldLevel, int newLevel)
		{
			if (oldLevel < 2 || newLevel < oldLevel)
			{
				return;
			}
			if (string.IsNullOrEmpty(mData.AbilityFile))
			{
				return;
			}

			Dictionary<string, KVLib.KeyValue> abilityDict = ConfigManager.Instance.GetAbilities(mData.AbilityFile);

			if (mData.LevelAbilities != null)
			{
				int size = mData.LevelAbilities.Length;
				for (int i = oldLevel - 2; i < newLevel - 1; ++i)
				{
					if (i >= size)
					{
						Debug.LogWarning("Invalid passive index " + i);
						continue;
					}
					string id = mData.LevelAbilities[i];
					Ability3 ability = new Ability3(id, abilityDict[id], controller.Data, -1);
					ability.Owner = AbilityScope.Unit;
					mAbilityCmp.AddAbility(ability);
				}
			}
		}

		/// <summary>
		/// Only the most recently registered target is picked up, so the list works as a stack.
		/// </summary>
		public void TryToPickup()
		{
			if (mPickupList.Count > 0)
			{
				mPickupList[mPickupList.Count - 1].OnPickUp( controller );
			}
		}

		/// <summary>
		/// The new target is the only one outlined. If the same target registers twice it is added
		/// twice, and one UnRegister call removes only one copy.
		/// </summary>
		public void RegisterPickUpEvent(IPickUpTarget target)
		{
			if (mInputLocked)
				return;

			for (int i = 0; i < mPickupList.Count; ++i)
			{
				var item = mPickupList[i];
				if (item != target)
				{
					item.EnableOutLine(false);
				}
			}

			target.EnableOutLine(true);
			mPickupList.Add(target);

			// The hero outline and attention effect are switched only when the event has
			// subscribers.
			if (PickupStateChanged != null)
			{
				PickupStateChanged(HeroState.Pickup);
				transform.Find("Model").GetComponent<cakeslice.Outline>().enabled = true;
				mExpressionCmp.ShowAttentionEffect();
			}
		}

		/// <summary>
		/// After removal, the outline moves back to the newest remaining target. The Normal state,
		/// hero outline and attention effect reset only when the list becomes empty.
		/// </summary>
		public void UnRegisterPickUpEvent(IPickUpTarget target)
		{
			mPickupList.Remove(target);
			target.EnableOutLine(false);
            for(int i=0; i < mPickupList.Count - 1; ++i)
            {
                IPickUpTarget item = mPickupList[i];
                item.EnableOutLine(false);
            }
            if (mPickupList.Count > 0)
            {
                mPickupList[mPickupList.Count - 1].EnableOutLine(true);
            }

            if (mPickupList.Count == 0 && PickupStateChanged != null)
			{
				PickupStateChanged(HeroState.Normal);
				transform.Find("Model").GetComponent<cakeslice.Outline>().enabled = false;
				mExpressionCmp.HideAttentionEffect();
			}
		}

		/// <summary>
		/// Applies a chest reward by item kind. A stunned hero gets false and the reward is not
		/// applied. Every kind returns true except Ability, whose result comes from the ability
		/// display's replace call.
		/// </summary>
		public bool PickUpItem(ChestReward reward, UnityEngine.Vector3 position)
		{
			if (controller.Data.HasStatus(UnitState2.Stun))
			{
				return false;
			}

			bool pickedUp = true;
			switch (reward.ItemType)
			{
				case ItemKind.Weapon:
					{
						mHeroWeapon.PickupWeapon(reward.Id, reward.Count, reward.Quality, reward.Properties);
						break;
					}
				case ItemKind.Coin:
					CoinData coinData = ConfigManager.Instance.GetCoinData(reward.Id);
					mGoldCmp.GetGold(coinData.Coin);
                    GameStatistics coinStats = ModuleLocator.Get<GameStatistics>();
					// TotalGold goes up by 1 per pickup, not by the coin amount, while MaximumGold
					// tracks the highest gold held.
					coinStats.IncrementStat(StatType2.TotalGold, 1);
					coinStats.SetMaximumStat(StatType2.MaximumGold, mGoldCmp.CurrentGold());
					Singleton<SoundManager>.Instance.PlayThrottled(coinData.PickupSoundId, transform.position, false);
					break;
				case ItemKind.Ammo:
					AmmoData ammoData = ConfigManager.Instance.GetAmmoData(reward.Id);
					// Config stores ammo as a percent, so 25 becomes a 0.25 fraction of the
					// magazine.
					GetAmmo(ammoData.Ammo / 100.0f);
					Singleton<SoundManager>.Instance.PlayThrottled(ammoData.PickupSoundId, position, false);
					break;
				case ItemKind.LifeFlask:
					LifeFlaskData lifeFlaskData = ConfigManager.Instance.GetLifeFlask(reward.Id);
					GainLifeFlask(lifeFlaskData.Life);
					break;
				case ItemKind.Blueprint:
					Singleton<SoundManager>.Instance.PlaySound(9019, false);
					ItemDataBase weaponFormData = ConfigManager.Instance.GetBlueprintData( reward.Id );
					break;
				case ItemKind.Ornament:
                    OrnamentData ornamentData = ConfigManager.Instance.GetOrnamentData(reward.Id);
                    // If an ornament with this id is already equipped, that slot is used.
                    // Otherwise the slot selected in the ornament UI is used.
                    int index = mHeroWeapon.OrnamentEquipSlot(ornamentData.Id);
                    if(index == -1)
                    {
                        index = GameUI.Instance.Ornaments.SelectedIndex;
                    }
                    mHeroWeapon.PickUpOrnament(ornamentData, reward.Count, reward.Quality, index);

					string ornamentEvent = StatTracker.Instance.PickupOrnamentMessage;
					Dictionary<string, object> ornamentEventParams = new Dictionary<string, object>();
					ornamentEventParams.Add("ornament_id", ornamentData.Name);
					ornamentEventParams.Add("ornament", LocalizationManager.Translate(ornamentData.Name));
					AnalyticsTracker.TrackEvent(ornamentEvent, ornamentEventParams);

                    Singleton<SoundManager>.Instance.PlayThrottled(9033, transform.position, false);
                    break;
				case ItemKind.Ability:
					RandomItemAbilityData abilityData = ConfigManager.Instance.GetRandomItemAbilityData(reward.Id);
                    pickedUp = GameUI.Instance.AbilityDisplay.RepleceAbility(abilityData.Name, position);
                    if (pickedUp)
                    {
                        string abilityEvent = StatTracker.Instance.DropAbilityAltMessage;
                        Dictionary<string, object> abilityEventParams = new Dictionary<string, object>();
                        abilityEventParams.Add("ability_id", abilityData.Name);
                        abilityEventParams.Add("ability", LocalizationManager.Translate(abilityData.Name));
                        AnalyticsTracker.TrackEvent(abilityEvent, abilityEventParams);
                        Singleton<SoundManager>.Instance.PlayThrottled(9029, transform.position, false);
                    }
                    break;
				case ItemKind.SoulPiece:
					// Each soul piece adds 1 to the notifying stat, which may raise its change
					// notification.
					NotifyingStat2 force = Controller.Data.FindComponent<NotifyingStat2>();
					force.Value += 1;
					break;
				case ItemKind.TempArmor:
					// Chest temporary armor adds 3. No max armor recompute is done here.
					controller.Data.FindComponent<ArmorTempStats>().TempArmorValue += 3;
					Singleton<SoundManager>.Instance.PlayThrottled(9034, transform.position, false);
					break;
				case ItemKind.MaxArmor:
                    // The base goes up first, then max armor is recomputed, so restoring 1 point
                    // can fill the new capacity.
                    controller.Data.FindComponent<ArmorStats>().BaseArmor += 1;
					controller.UpdateProperty(StatType.MaxArmor);
                    mArmorCmp.RestoreArmor(1);
                    Singleton<SoundManager>.Instance.PlayThrottled(9034, transform.position, false);
                    break;
				case ItemKind.MaxLife:                    
					// Raises the base max health, stored in Health2.Armor, recomputes MaxHealth,
					// then heals 1 into the new capacity.
					controller.Data.FindComponent<Health2>().Armor += 1;
					controller.UpdateProperty(StatType.MaxHealth);
					mHealthCmp.Heal(1, true);
					break;
				default:
					break;
			}
			return pickedUp;
		}

		/// <summary>
		/// Same dispatch for world items, using data carried on the item instead of a config
		/// lookup. It adds a CoinBag kind that grants its coinCount as gold. Weapons are picked up
		/// at slot 0, and temporary armor here adds 2.
		/// </summary>
		public bool PickUpItem(Rebellion.Item.ItemBase item, UnityEngine.Vector3 position)
		{
			if (controller.Data.HasStatus(UnitState2.Stun))
			{
				return false;
			}

			bool pickedUp = true;
			switch (item.ItemType)
			{
				case ItemKind.Weapon:
					{
						var weapon = item as WeaponItem;
						mHeroWeapon.PickupWeapon(weapon, 0);
						break;
					}
				case ItemKind.Coin:
					CoinData coinData = item.ItemDataBase as CoinData;
					mGoldCmp.GetGold(coinData.Coin);
					GameStatistics coinStats = ModuleLocator.Get<GameStatistics>();
                    coinStats.IncrementStat(StatType2.TotalGold, 1);
					coinStats.SetMaximumStat(StatType2.MaximumGold, mGoldCmp.CurrentGold());
					break;
				case ItemKind.Ammo:
					AmmoData ammoData = item.ItemDataBase as AmmoData;
					GetAmmo(ammoData.Ammo / 100.0f);
					Singleton<SoundManager>.Instance.PlayThrottled(ammoData.PickupSoundId, position, false);
					break;
				case ItemKind.LifeFlask:
					LifeFlaskData lifeFlaskData = item.ItemDataBase as LifeFlaskData;
					GainLifeFlask(lifeFlaskData.Life);
					break;
				case ItemKind.Blueprint:
					Singleton<SoundManager>.Instance.PlaySound(9019, false);
					break;
				case ItemKind.Ornament:
					Rebellion.Item.ItemBase ornament = item;
                    if (item == null)
                    {
                        Debug.LogError("ornament is not Item.Item");
                    }
                    if (!(ornament.ItemDataBase is OrnamentData))
                    {
                        Debug.LogError("ornament.ItemDataBase is not OrnamentData");
                    }
					
					int index = mHeroWeapon.OrnamentEquipSlot(ornament.Id);
                    if(index == -1)
                    {
                        index = GameUI.Instance.Ornaments.SelectedIndex;
                    }
                    // The item's Level is passed in the position that takes a count in the
                    // chest-reward overload.
                    mHeroWeapon.PickUpOrnament(ornament.ItemDataBase as OrnamentData, ornament.Level, ornament.Quality, index);

					string ornamentEvent = StatTracker.Instance.PickupOrnamentMessage;
					Dictionary<string, object> ornamentEventParams = new Dictionary<string, object>();
					ornamentEventParams.Add("ornament_id", ornament.ItemDataBase.Name);
					ornamentEventParams.Add("ornament", LocalizationManager.Translate(ornament.ItemDataBase.Name));
					AnalyticsTracker.TrackEvent(ornamentEvent, ornamentEventParams);

                    Singleton<SoundManager>.Instance.PlayThrottled(9033, transform.position, false);
                    break;
				case ItemKind.Ability:
					RandomItemAbilityData abilityData = item.ItemDataBase as RandomItemAbilityData;
                    pickedUp = GameUI.Instance.AbilityDisplay.RepleceAbility(abilityData.Name, position);
					if (pickedUp)
					{
						string abilityEvent = StatTracker.Instance.DropAbilityAltMessage;
						Dictionary<string, object> abilityEventParams = new Dictionary<string, object>();
						abilityEventParams.Add("ability_id", abilityData.Name);
						abilityEventParams.Add("ability", LocalizationManager.Translate(abilityData.Name));
						AnalyticsTracker.TrackEvent(abilityEvent, abilityEventParams);
						Singleton<SoundManager>.Instance.PlayThrottled(9029, transform.position, false);
					}
                    break;
				case ItemKind.SoulPiece:
					NotifyingStat2 force = Controller.Data.FindComponent<NotifyingStat2>();
					force.Value += 1;
					break;
				case ItemKind.CoinBag:
					int coin = (item.ItemDataBase as CoinBagItemData).coinCount;
					mGoldCmp.GetGold(coin);
                    GameStatistics coinBagStats = ModuleLocator.Get<GameStatistics>();
					coinBagStats.IncrementStat(StatType2.TotalGold, 1);
					coinBagStats.SetMaximumStat(StatType2.MaximumGold, mGoldCmp.CurrentGold());
					break;
				case ItemKind.TempArmor:
					controller.Data.FindComponent<ArmorTempStats>().TempArmorValue += 2;
					break;
				case ItemKind.MaxArmor:
					controller.Data.FindComponent<ArmorStats>().BaseArmor += 1;
					controller.UpdateProperty(StatType.MaxArmor);
					mArmorCmp.RestoreArmor(1);
					Singleton<SoundManager>.Instance.PlayThrottled(9034, transform.position, false);
					break;
				case ItemKind.MaxLife:
					controller.Data.FindComponent<Health2>().Armor += 1;					
					controller.UpdateProperty(StatType.MaxHealth);
					mHealthCmp.Heal(1, true);
					break;
				default:
					break;
			}
			return pickedUp;
		}

		/// <summary>
		/// The heal bonus is read from the game controller's player hero entity, not from this
		/// controller's data. For example, a flask of 2 with a bonus of 1 heals 3.
		/// </summary>
		private void GainLifeFlask(int value)
		{
			ZeroIntStat healBonusStat = GameController.Instance.PlayerHeroEntity.FindComponent<ZeroIntStat>();
			if (healBonusStat != null)
			{
				value += healBonusStat.Value;
			}
			mHealthCmp.Heal(value, true);
			ModuleLocator.Get<CollectionManager>().TrackAction19();
		}

		/// <summary>
		/// Adds ammo as a fraction of MaxAmmo, rounded up. For example, MaxAmmo 120 at 0.25 gives
		/// 30, and MaxAmmo 7 at 0.25 gives 1.75, which rounds to 2. An infinite or non-gun hand
		/// weapon sends the ammo to backpack slot 0 instead.
		/// </summary>
		public void GetAmmo(float ammo)
		{
			WeaponItem weapon = mHeroWeapon.GetWeapon(0);
			if (weapon == null)
				return;

			// 在武器被更换的情况下
			if (weapon.Id == mDefaultWeapon.Id)
			{
				// The fallback gun is matched by Id here, and removing it brings back the real
				// hand weapon, which gets the ammo.
				mHeroWeapon.RemoveTemporaryWeapon( true );
				weapon = mHeroWeapon.GetWeapon( 0 );
				if (weapon == null)
					return;
			}

			if (weapon.WeaponKind == WeaponKind.Gun)
			{
				GunItem gunData = weapon as GunItem;
				if (!gunData.IsInfiniteAmmo())
				{
					int maxAmmo = gunData.MaxAmmo;
					gunData.AddAmmo( UnityEngine.Mathf.CeilToInt( maxAmmo * ammo ) );
				}
				else
				{
					// BackWeaponGetAmmo attaches the pickup effect itself, so returning here keeps
					// it from being attached twice.
					BackWeaponGetAmmo( ammo );
					return;
				}
			}
			else
			{
				BackWeaponGetAmmo( ammo );
				return;
			}

			if (mBuffEffectCmp)
			{
				ParsedValue<StatType> pickUpAmmo = new ParsedValue<StatType>();
				// The effect text is the percent value, so 0.25 shows as 25 with a BonusPercent
				// source.
				pickUpAmmo.Text = (ammo * 100).ToString();
				pickUpAmmo.Source = AbilityOperation.BonusPercent;
				mBuffEffectCmp.AttachEffect( StatType.Ammo, pickUpAmmo );
			}
			else
			{
				Debug.LogWarning("no BuffEffectCmp!");
			}
		}

		/// <summary>
		/// Returns 0 with no hand weapon. It returns 1 for the fallback gun, non-guns and infinite
		/// guns. For example, 90 of 120 rounds gives 0.75.
		/// </summary>
		public float GetAmmoPercent()
		{
			WeaponItem weapon = mHeroWeapon.GetWeapon(0);
			if (weapon == null)
				return 0.0f;

			float result = 1.0f;

			// 在武器没有被更换的情况下
			if (weapon.Id != mDefaultWeapon.Id && weapon.WeaponKind == WeaponKind.Gun)
			{
				GunItem gunData = weapon as GunItem;
				if (!gunData.IsInfiniteAmmo())
				{
					int maxAmmo = gunData.MaxAmmo;
					result = (float)gunData.Ammo / (float)maxAmmo;
				}
			}

			return result;
		}

		public int GetUsedAmmoCount()
		{
			// With no hand weapon, 0 is reported.
			WeaponItem weapon = mHeroWeapon.GetWeapon(0);
			if (weapon == null)
				return 0;

			int usedAmmo = 0;

			// 在武器没有被更换的情况下
			if (weapon.Id != mDefaultWeapon.Id && weapon.WeaponKind == WeaponKind.Gun)
			{
				GunItem gunData = weapon as GunItem;
				if (!gunData.IsInfiniteAmmo())
				{
					int maxAmmo = gunData.MaxAmmo;
					int remainAmmo = gunData.Ammo;
					// For example, MaxAmmo 120 and Ammo 90 give 30 used. Cases
					// without a finite magazine report 0.
					usedAmmo = maxAmmo - remainAmmo;
				}
			}

			return usedAmmo;
		}

		/// <summary>
		/// Fills backpack slot 0 when it holds a finite gun, using the same rounded-up fraction as
		/// GetAmmo. If the hand holds the fallback gun, it is dropped. The pickup effect is
		/// attached whether or not any ammo was added.
		/// </summary>
		public void BackWeaponGetAmmo( float ammo )
		{
			WeaponItem backWeapon = mHeroWeapon.GetBackpackWeapon( 0 );
            if (backWeapon != null && backWeapon.WeaponKind == WeaponKind.Gun)
            {
				GunItem gunData = backWeapon as GunItem;
                if (!gunData.IsInfiniteAmmo())
                {
                    int maxAmmo = gunData.MaxAmmo;
                    gunData.AddAmmo( UnityEngine.Mathf.CeilToInt( maxAmmo * ammo ) );
                }
            }

			// 在武器被更换的情况下
			WeaponItem weapon = mHeroWeapon.GetWeapon( 0 );
			// Unlike GetAmmo, this check compares object references with the fallback item, not
			// Ids.
			if (weapon == mDefaultWeapon)
			{
				mHeroWeapon.RemoveTemporaryWeapon( true );
			}

			if (mBuffEffectCmp)
			{
				ParsedValue<StatType> pickUpAmmo = new ParsedValue<StatType>();
				pickUpAmmo.Text = (ammo * 100).ToString();
				pickUpAmmo.Source = AbilityOperation.BonusPercent;
				mBuffEffectCmp.AttachEffect( StatType.Ammo, pickUpAmmo );
			}
			else
			{
				Debug.LogWarning( "no BuffEffectCmp!" );
			}
		}

		/// <summary>
		/// Drops the fallback gun only when it is the exact object in hand. Any other hand weapon
		/// is left alone.
		/// </summary>
		public void RemoveTemporaryWeapon()
		{
			WeaponItem weapon = mHeroWeapon.GetWeapon( 0 );
			if (weapon == mDefaultWeapon)
			{
				mHeroWeapon.RemoveTemporaryWeapon( true );
			}
		}

		/// <summary>
		/// Each cleared chapter upgrades the pet with the chapter number. Clearing chapter 3, stage
		/// 5 also writes a local setting once and never overwrites it.
		/// </summary>
		public void OnClearChapter( int chapter, int stage )
		{
			if( HeroUnit != null )
			{
                HeroUnit.GetSceneComponent<PetComponent>().Upgrade(chapter);
			}
			if ( chapter == 3 && stage == 5 )
			{
				LocalDatabase achievement = ModuleLocator.Get<LocalDatabase>();
				if (!achievement.HasSetting( GameConfig.EncodedValue1 ))
				{
					achievement.SetIntSetting( GameConfig.EncodedValue1, 1, true );
				}
			}
		}

		/// <summary>
		/// The event args come from a pool and are released as soon as every modifier has handled
		/// the MarkerEcho event, so the instance can be reused by the next Get.
		/// </summary>
		private void AddAbilityToOwner(Unit2 pet)
		{
			UnitEventArgs eventArgs = ObjectPool<UnitEventArgs>.Get().Initialize( pet );

			mAbilityList.ForEach(modifier => modifier.RaiseEvent(ModifierTokens.MarkerEcho, eventArgs));

			ObjectPool<UnitEventArgs>.Release(eventArgs);
		}

		private void Update()
		{
			UpdateBreakOut();
		}

		/// <summary>
		/// Applies only to units with the HasStealth status. Standing still, at a speed of 0.01 or
		/// less, for mMaxStandTime seconds enters stealth, and stealth ends after mMaxStealthTime
		/// seconds. For example, 60 still frames of about 0.0167 s reach 1 s. Moving while in
		/// stealth does not end it here.
		/// </summary>
		private void UpdateBreakOut()
		{
			if (Controller.Data.HasStatus( UnitState2.HasStealth ))
			{
				if (Controller.Data.HasStatus( UnitState2.InStealth ))
				{
					mStealthTime += UnityEngine.Time.deltaTime;
					if( mStealthTime >= mMaxStealthTime )
					{
						ExitStealth();
					}
				}
				else
				{
					if (mRigidBody.velocity.magnitude > 0.01f)
					{
						mStandTime = 0;
					}
					else
					{
						mStandTime += UnityEngine.Time.deltaTime;
						if ( mStandTime >= mMaxStandTime )
						{
							EnterStealth();
						}
					}
				}
			}
		}

		/// <summary>
		/// Half alpha marks the hidden state. Both timers are reset so the stealth duration counts
		/// from 0, then modifiers get the MarkerUniform event through pooled args.
		/// </summary>
		private void EnterStealth()
		{
			Controller.Data.AddStatus( UnitState2.InStealth );

			var color = mModel.GetTint();
			color.a = 0.5f;
			mModel.Tint( color );

			mStandTime = 0;
			mStealthTime = 0;

            UnitEventArgs eventArgs = ObjectPool<UnitEventArgs>.Get().Initialize( Controller.Data );

			mAbilityList.ForEach(modifier => modifier.RaiseEvent(ModifierTokens.MarkerUniform, eventArgs));

			ObjectPool<UnitEventArgs>.Release( eventArgs );
		}

		/// <summary>
		/// Does nothing unless the hero is in stealth. mStandTime stays 0 through stealth, so after
		/// exiting the hero must stand still another full mMaxStandTime to hide again.
		/// </summary>
		public void ExitStealth()
		{
			if (Controller.Data.HasStatus( UnitState2.InStealth ))
			{
				Controller.Data.RemoveStatus( UnitState2.InStealth );

				var color = mModel.GetTint();
				color.a = 1f;
				mModel.Tint( color );

				mStealthTime = 0;
			}
		}

		/// <summary>
		/// The lock marker is loaded from the recycled asset once and reused after that. Each found
		/// target reactivates it, points it and the camera look-at at the target, and switches the
		/// camera to its find-target correction speed.
		/// </summary>
		private void OnFindTarget( Unit2 target )
		{
			if (!mLookAtTarget)
			{
				GameObject o = AssetBundleManager.GetRecycledGameObject( "common/LockTarget", true );
				mLookAtTarget = o.GetComponent<FollowTarget>();
				mLookAtTarget.SetShouldHide();
			}

			mLookAtTarget.gameObject.SetActive(true);
			mLookAtTarget.Target = target.GetController().transform;
			CameraController cameraController = CameraController.Instance;
			cameraController.FollowTarget = CameraLookAt;
			cameraController.ReviseSpeed = cameraController.FindTargetReviseSpeed;
			CameraController.Instance.LookAtTransform = target.GetController().transform;
		}

		/// <summary>
		/// Uses the marker created by OnFindTarget, so a found-target event must have come first.
		/// It clears both look-at targets and switches the camera to its lose-target speed.
		/// </summary>
		private void OnLoseTarget( Unit2 target )
		{
			mLookAtTarget.Target = null;
			mLookAtTarget.gameObject.SetActive( false );
			
			CameraController cameraController = CameraController.Instance;
			cameraController.FollowTarget = CameraLookAt;
			cameraController.ReviseSpeed = cameraController.LoseTargetReviseSpeed;
			cameraController.LookAtTransform = null;
		}

		private void OnEquipWeapon( WeaponItem weapon )
		{
			Singleton<InstanceIdRegistry>.Instance.GetItem<WeaponController>( weapon.InstanceId );
		}
		private void OnUnEquipWeapon( WeaponItem weapon )
		{
			Singleton<InstanceIdRegistry>.Instance.GetItem<WeaponController>( weapon.InstanceId );
		}

		/// <summary>
		/// Does nothing once MaxTarotNum tarots are held. The ability is loaded from the tarot
		/// ability file at unit scope and the name is recorded for saving. When six or more are
		/// held, task 24 progress is reported, then an analytics event is sent.
		/// </summary>
		public void AddTarot( string abilityName )
		{
			if (!CanAddTarot())
			{
				return;
			}
			KVLib.KeyValue abilityData = ConfigManager.Instance.GetAbility("Tarot/tarot_abilities", abilityName);
			Ability3 ability = new Ability3(abilityData.Key, abilityData, controller.Data, -1);
			ability.Owner = AbilityScope.Unit;
			controller.GetComponent<AbilityCmp>().AddAbility(ability);
			mTarotList.Add(abilityName);
			if (mTarotList.Count >= 6)
			{
				ModuleLocator.Get<PlayerData>().UpdateTaskProgress(24, 1);
			}

			string tarotEvent = StatTracker.Instance.PickupTarotMessage;
			Dictionary<string, object> tarotEventParams = new Dictionary<string, object>();
			tarotEventParams.Add("tarot_id", abilityName);
			tarotEventParams.Add("tarot", LocalizationManager.Translate(abilityName));
			AnalyticsTracker.TrackEvent(tarotEvent, tarotEventParams);
		}

		/// <summary>
		/// Returns the live list, not a copy, so changes made by callers change what GetSave and
		/// GetArchive write.
		/// </summary>
		public List<string> GetTarotList()
		{
			return mTarotList;
		}

        /// <summary>
        /// Public and static, so one change sets the tarot cap for every hero instance. The task
        /// check in AddTarot uses its own literal 6.
        /// </summary>
        public static int MaxTarotNum = 6;
        public bool CanAddTarot()
        {
            return mTarotList.Count < MaxTarotNum;
        }

        /// <summary>
        /// Pickup targets in order of registration. The last entry is the one outlined and picked.
        /// </summary>
        private List<IPickUpTarget> mPickupList = new List<IPickUpTarget>();
		private float mMaxStandTime = 1.0f;
		private float mMaxStealthTime = 4.0f;

		/// <summary>
		/// Names of granted tarot abilities in the order added. They are saved and re-added through
		/// AddTarot on load.
		/// </summary>
		private List<string> mTarotList = new List<string>();
	}
}

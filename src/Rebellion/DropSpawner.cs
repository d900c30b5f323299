/*
 * Spawns collectible objects such as coins, ammo, armor, life flasks, blueprints, weapons,
 * ornaments, abilities and soul pieces. Each one comes from a pooled prefab, gets its item data
 * and is parented under DropRoot. The Drop methods all go through DropItem, which keeps the pickup
 * trigger off while a drop plays with a given or random velocity, then switches it on and resolves
 * a promise; manual-pickup drops chain a ShowLight call onto that promise. The NoDrop and Shining
 * methods place the object at once and can let it bob with HarmonicMove. Coins are split greedily
 * over CoinDenominations, which BuildCoinDenominations must fill first. The itemSlots state, set
 * by TryFillSlot and cleared by ResetSlots, steers ornament picks in CreateShiningPickups.
 */
namespace Rebellion
{
    using Rebellion.AssetBundles;
    using Rebellion.DropItem;
    using Rebellion.Item;
    using Promises;
    using System;
    using System.Collections.Generic;
    using Umeng;
    using UnityEngine;
    using global::Utils;

    /// <summary>
    /// Plain class, not a MonoBehaviour, so DropRoot and CoinDenominations must be set up by
    /// whoever owns it before any spawn call.
    /// </summary>
    public class DropSpawner
    {
        /// <summary>
        /// Pairs of (coin data Id, coin value). The coin spawners rely on this being sorted by
        /// value from largest to smallest, which BuildCoinDenominations ensures. While the list is
        /// empty, the coin spawners create nothing.
        /// </summary>
        public List<KeyValuePair<int, int>> CoinDenominations = new List<KeyValuePair<int, int>>();
        /// <summary>
        /// Slots are structs that steer ornament choice in CreateShiningPickups. An ItemId of -1
        /// marks a slot as empty. The single default slot targets ornament type 4 and uses its item
        /// with a 0.9 chance once filled.
        /// </summary>
        private ItemSlot[] itemSlots = new ItemSlot[] { new ItemSlot
        {
            Kind = 4,
            ItemId = -1,
            Chance = 0.9f
        } };
        /// <summary>
        /// Every spawned object and trail is reparented here. Scales are then set as localScale, so
        /// they are relative to this transform.
        /// </summary>
        public Transform DropRoot;

        /// <summary>
        /// Appends one pair per CoinData to whatever the list already holds, then sorts it by value
        /// in descending order. With coin values 1, 10 and 5, the list ends up ordered 10, 5, 1.
        /// </summary>
        public void BuildCoinDenominations()
        {
            foreach (CoinData data in ConfigManager.Instance.GetAllCoinData())
            {
                this.CoinDenominations.Add(new KeyValuePair<int, int>(data.Id, data.Coin));
            }
            // The comparison delegate is cached in a static field on first use, so later calls and
            // other instances reuse the same delegate.
            Comparison<KeyValuePair<int, int>> comparison = SortComparer.CachedComparison;
            if (comparison == null)
            {
                comparison = SortComparer.CachedComparison = new Comparison<KeyValuePair<int, int>>(SortComparer.Instance.CompareByValueDescending);
            }
            this.CoinDenominations.Sort(comparison);
        }

        /// <summary>
        /// Gives a launch velocity with a uniform random direction in the XY plane and a random
        /// speed from 0.5 to 3. Z is fixed at -15. For example, an angle of about 1.5708 (a quarter
        /// turn) with speed 2 gives roughly (0, 2, -15).
        /// </summary>
        private Vector3 RandomDropVelocity()
        {
            // The upper bound is 2π as a float, so any heading in the plane can come up.
            float angle = UnityEngine.Random.Range(0f, 6.28318548f);
            float speed = UnityEngine.Random.Range(0.5f, 3f);
            return new Vector3(Mathf.Cos(angle) * speed, Mathf.Sin(angle) * speed, -15f);
        }

        /// <summary>
        /// Shared by every Drop method. It sets the velocity on the object's ADropCmp and starts
        /// its Drop, then returns a promise that callers can chain onto. The dropObject must carry
        /// both ADropCmp and APickupCmp.
        /// </summary>
        private IPromise2 DropItem(GameObject dropObject, Vector3 velocity)
        {
            // The context keeps the pickup and the promise alive until the drop's own promise
            // calls back into ActivatePickup.
            DropItemContext context = new DropItemContext {
                Completion = new Promise()
            };
            ADropCmp drop = dropObject.GetComponent<ADropCmp>();
            drop.SetVel(velocity);
            context.Pickup = dropObject.GetComponent<APickupCmp>();
            // The trigger is switched off before the drop starts and stays off until
            // ActivatePickup runs. Any EnableTrigger(true) a caller made earlier is overridden
            // here.
            context.Pickup.EnableTrigger(false);
            // When the drop animation resolves, the trigger is turned back on and Completion is
            // fulfilled, in that order.
            drop.Drop().AndThen(new System.Action(context.ActivatePickup));
            return context.Completion;
        }

        /// <summary>
        /// Coins skip DropItem. Each coin is told to fly to GameController.Instance.HeroEntity, and
        /// a trail effect follows it until it is picked.
        /// </summary>
        public void SpawnCoins(Vector3 position, int coinCount, Unit2 owner = null, Vector3? velocity = new Vector3?(), float pickupRadius = 3f)
        {
            // Greedy split from the largest denomination down. With values 10, 5 and 1, a count of
            // 27 gives 2, 1 and 2 coins. counts[i] lines up with CoinDenominations[i].
            int remaining = coinCount;
            // counts is filled in the same order as CoinDenominations. Whatever is left in
            // remaining after the smallest value is not spawned.
            List<int> counts = new List<int>(this.CoinDenominations.Count);
            foreach (KeyValuePair<int, int> denomination in this.CoinDenominations)
            {
                int coinsOfValue = remaining / denomination.Value;
                remaining -= coinsOfValue * denomination.Value;
                counts.Add(coinsOfValue);
            }
            for (int i = 0; i < counts.Count; i++)
            {
                // The coin data is looked up once per denomination, not once per coin.
                CoinData coinData = ConfigManager.Instance.GetCoinData(this.CoinDenominations[i].Key);
                for (int j = 0; j < counts[i]; j++)
                {
                    CoinTrailContext trailContext = new CoinTrailContext();
                    // A pooled coin object. Position, parent, scale and item are all reset below
                    // because a recycled instance may still carry values from its last use.
                    GameObject coin = AssetBundleManager.GetRecycledGameObject("item/AnimatorAutoPickupDropItem", true);
                    coin.transform.position = position;
                    coin.transform.SetParent(this.DropRoot);
                    // Only X and Y take the configured scale; Z keeps the prefab's existing value.
                    coin.transform.localScale = new Vector3(coinData.Scale, coinData.Scale, coin.transform.localScale.z);
                    coin.GetComponent<DropItemCmp>().Init(new ItemBase(coinData, 1, ItemQuality.white));
                    AutoPickupCmp pickup = coin.GetComponent<AutoPickupCmp>();
                    pickup.SetPickupRadius(pickupRadius);
                    // Owner and fly target are both the hero entity, read each time from
                    // GameController.Instance.
                    pickup.SetOwner(GameController.Instance.HeroEntity);
                    pickup.FlyToTarget(GameController.Instance.HeroEntity);
                    // The trail comes from the pool and follows the coin through FollowTarget. It
                    // is placed on the coin before being activated, so it starts at the coin's
                    // position.
                    trailContext.Trail = AssetBundleManager.GetRecycledGameObject("item/CoinTrailEffect", false);
                    trailContext.Trail.transform.SetParent(this.DropRoot);
                    trailContext.Follower = trailContext.Trail.GetComponent<FollowTarget>();
                    trailContext.Follower.Target = coin.transform;
                    trailContext.Trail.transform.position = coin.transform.position;
                    trailContext.Trail.SetActive(true);
                    // On pickup, ReleaseTrail stops the follow and despawns the trail 0.2 s later.
                    // The delay lets the trail finish where the coin vanished.
                    pickup.Picked += new System.Action<Unit2, DropItemCmp>(trailContext.ReleaseTrail);
                }
            }
        }

        /// <summary>
        /// Uses the same greedy denomination split and coin setup as SpawnCoins. The pickup radius
        /// here is fixed at 3.
        /// </summary>
        public void SpawnSpreadCoins(Vector3 position, int coinCount, Vector3 velocity, float spreadAngle, float spreadDepth, Unit2 owner = null)
        {
            // With descending values 10, 5 and 1 and coinCount 8, counts becomes 0, 1 and 3.
            int remaining = coinCount;
            List<int> counts = new List<int>(this.CoinDenominations.Count);
            foreach (KeyValuePair<int, int> denomination in this.CoinDenominations)
            {
                int coinsOfValue = remaining / denomination.Value;
                remaining -= coinsOfValue * denomination.Value;
                counts.Add(coinsOfValue);
            }
            for (int i = 0; i < counts.Count; i++)
            {
                CoinData coinData = ConfigManager.Instance.GetCoinData(this.CoinDenominations[i].Key);
                for (int j = 0; j < counts[i]; j++)
                {
                    // Each coin gets its own context, so each Picked handler releases only that
                    // coin's trail.
                    SpreadTrailContext trailContext = new SpreadTrailContext();
                    GameObject coin = AssetBundleManager.GetRecycledGameObject("item/AnimatorAutoPickupDropItem", true);
                    coin.transform.position = position;
                    coin.transform.SetParent(this.DropRoot);
                    coin.transform.localScale = new Vector3(coinData.Scale, coinData.Scale, coin.transform.localScale.z);
                    coin.GetComponent<DropItemCmp>().Init(new ItemBase(coinData, 1, ItemQuality.white));
                    AutoPickupCmp pickup = coin.GetComponent<AutoPickupCmp>();
                    pickup.SetPickupRadius(3f);
                    pickup.SetOwner(GameController.Instance.HeroEntity);
                    pickup.FlyToTarget(GameController.Instance.HeroEntity);
                    Vector3 vel = UnityEngine.Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(-spreadAngle, spreadAngle)) * velocity;
                    vel.z += UnityEngine.Random.Range(-spreadDepth, spreadDepth);
                    trailContext.Trail = AssetBundleManager.GetRecycledGameObject("item/CoinTrailEffect", false);
                    trailContext.Trail.transform.SetParent(this.DropRoot);
                    trailContext.Follower = trailContext.Trail.GetComponent<FollowTarget>();
                    trailContext.Follower.Target = coin.transform;
                    trailContext.Trail.transform.position = coin.transform.position;
                    trailContext.Trail.SetActive(true);
                    pickup.Picked += new System.Action<Unit2, DropItemCmp>(trailContext.ReleaseTrail);
                }
            }
        }

        /// <summary>
        /// Drops a single bag item that carries the whole coinCount, instead of one object per
        /// coin.
        /// </summary>
        public void DropCoinBag(Vector3 position, int coinCount, Unit2 owner = null, Vector3? velocity = new Vector3?(), float pickupRadius = 3f)
        {
            CoinBagItemData data = new CoinBagItemData {
                Type = 8,
                coinCount = coinCount,
                Texture = "item/钱袋子"
            };
            GameObject dropObject = AssetBundleManager.GetRecycledGameObject("item/SpriteAutoPickupDropItem", true);
            dropObject.GetComponent<DropItemCmp>().Init(new ItemBase(data, 1, ItemQuality.white));
            AutoPickupCmp pickup = dropObject.GetComponent<AutoPickupCmp>();
            pickup.SetPickupRadius(pickupRadius);
            // The owner is set only when the given unit is a hero; for any other unit, or null, no
            // owner is set.
            if (((owner != null) && (owner.Kind == UnitKind2.Hero)))
            {
                pickup.SetOwner(owner);
            }
            dropObject.transform.position = position;
            dropObject.transform.SetParent(this.DropRoot);
            dropObject.transform.localScale = new Vector3(data.Scale, data.Scale, dropObject.transform.localScale.z);
            // A null velocity means "pick one", so a random velocity from RandomDropVelocity is
            // used.
            if (velocity == null)
            {
                velocity = new Vector3?(this.RandomDropVelocity());
            }
            this.DropItem(dropObject, velocity.Value);
        }

        /// <summary>
        /// Convenience overload that uses a random launch velocity.
        /// </summary>
        public void DropAmmo(Vector3 position, int id)
        {
            this.DropAmmo(position, this.RandomDropVelocity(), id);
        }

        /// <summary>
        /// Drops one ammo item with radius 2.04. It attaches the same pooled trail effect that
        /// coins use, and releases it on pickup.
        /// </summary>
        public void DropAmmo(Vector3 position, Vector3 velocity, int id)
        {
            AmmoTrailContext trailContext = new AmmoTrailContext();
            AmmoData ammoData = ConfigManager.Instance.GetAmmoData(id);
            GameObject dropObject = AssetBundleManager.GetRecycledGameObject("item/SpriteAutoPickupDropItem", true);
            dropObject.GetComponent<DropItemCmp>().Init(new ItemBase(ammoData, 1, ItemQuality.white));
            AutoPickupCmp pickup = dropObject.GetComponent<AutoPickupCmp>();
            pickup.SetPickupRadius(2.04f);
            dropObject.transform.position = position;
            dropObject.transform.SetParent(this.DropRoot);
            dropObject.transform.localScale = new Vector3(ammoData.Scale, ammoData.Scale, dropObject.transform.localScale.z);
            // The drop starts before the trail exists, but the trail is placed on dropObject's
            // current position, which is its spawn point at this moment.
            this.DropItem(dropObject, velocity);
            trailContext.Trail = AssetBundleManager.GetRecycledGameObject("item/CoinTrailEffect", false);
            // A pooled trail can come back still active. Clearing its TrailRenderer points and
            // deactivating it first means the reactivation below starts a fresh trail instead of
            // drawing a streak from the old spot.
            if (trailContext.Trail.activeInHierarchy)
            {
                Debug.Log("trail is active");
                trailContext.Trail.GetComponent<TrailRenderer>().Clear();
                trailContext.Trail.SetActive(false);
            }
            trailContext.Trail.transform.SetParent(this.DropRoot);
            trailContext.Follower = trailContext.Trail.GetComponent<FollowTarget>();
            trailContext.Follower.Target = dropObject.transform;
            trailContext.Trail.transform.position = dropObject.transform.position;
            trailContext.Trail.SetActive(true);
            pickup.Picked += new System.Action<Unit2, DropItemCmp>(trailContext.ReleaseTrail);
        }

        /// <summary>
        /// Places ammo at rest with no drop animation and returns the object. Because no DropItem
        /// call follows, the trigger is turned on right away.
        /// </summary>
        public GameObject SpawnAmmoNoDrop(Vector3 position, int id, bool floating = true)
        {
            AmmoData ammoData = ConfigManager.Instance.GetAmmoData(id);
            GameObject dropObject = AssetBundleManager.GetRecycledGameObject("item/SpriteAutoPickupNoDropItem", true);
            dropObject.GetComponent<DropItemCmp>().Init(new ItemBase(ammoData, 1, ItemQuality.white));
            dropObject.transform.position = position;
            dropObject.transform.SetParent(this.DropRoot);
            dropObject.transform.localScale = new Vector3(ammoData.Scale, ammoData.Scale, dropObject.transform.localScale.z);
            dropObject.GetComponent<AutoPickupCmp>().EnableTrigger(true);
            // HarmonicMove sits on a child; it uses position as its origin and runs only when
            // floating is true.
            HarmonicMove harmonicMove = dropObject.GetComponentInChildren<HarmonicMove>();
            harmonicMove.Origin = position;
            harmonicMove.enabled = floating;
            return dropObject;
        }

        public void DropTempArmor(Vector3 position)
        {
            this.DropTempArmor(position, this.RandomDropVelocity());
        }

        /// <summary>
        /// The item data is built inline rather than read from ConfigManager. The scale is fixed at
        /// 1.
        /// </summary>
        public void DropTempArmor(Vector3 position, Vector3 velocity)
        {
            ArmorTrailContext trailContext = new ArmorTrailContext();
            ItemData data = new ItemData
            {
                Id = 0,
                Name = "TempArmor",
                Type = 9,
                Texture = "item/临时护盾"
            };
            GameObject dropObject = AssetBundleManager.GetRecycledGameObject("item/SpriteAutoPickupDropItem", true);
            dropObject.GetComponent<DropItemCmp>().Init(new ItemBase(data, 1, ItemQuality.white));
            dropObject.transform.position = position;
            dropObject.transform.SetParent(this.DropRoot);
            dropObject.transform.localScale = new Vector3(1f, 1f, dropObject.transform.localScale.z);
            AutoPickupCmp pickup = dropObject.GetComponent<AutoPickupCmp>();
            // This early enable is turned off again by DropItem and only comes back when the drop
            // resolves.
            pickup.EnableTrigger(true);
            pickup.SetPickupRadius(2.04f);
            this.DropItem(dropObject, velocity);
            trailContext.Trail = AssetBundleManager.GetRecycledGameObject("item/CoinTrailEffect", false);
            trailContext.Trail.transform.SetParent(this.DropRoot);
            trailContext.Follower = trailContext.Trail.GetComponent<FollowTarget>();
            trailContext.Follower.Target = dropObject.transform;
            trailContext.Trail.transform.position = dropObject.transform.position;
            trailContext.Trail.SetActive(true);
            pickup.Picked += new System.Action<Unit2, DropItemCmp>(trailContext.ReleaseTrail);
        }

        /// <summary>
        /// Uses the flask's configured scale and a pickup radius of 3. Unlike ammo and armor, no
        /// trail is attached.
        /// </summary>
        public void DropLifeFlask(Vector3 position, Vector3 velocity, int id)
        {
            LifeFlaskData lifeFlask = ConfigManager.Instance.GetLifeFlask(id);
            GameObject dropObject = AssetBundleManager.GetRecycledGameObject("item/SpriteAutoPickupDropItem", true);
            dropObject.GetComponent<DropItemCmp>().Init(new ItemBase(lifeFlask, 1, ItemQuality.white));
            dropObject.GetComponent<AutoPickupCmp>().SetPickupRadius(3f);
            dropObject.transform.position = position;
            dropObject.transform.SetParent(this.DropRoot);
            dropObject.transform.localScale = new Vector3(lifeFlask.Scale, lifeFlask.Scale, dropObject.transform.localScale.z);
            this.DropItem(dropObject, velocity);
        }

        public void DropLifeFlask(Vector3 position, int id)
        {
            this.DropLifeFlask(position, this.RandomDropVelocity(), id);
        }

        /// <summary>
        /// Same placement as SpawnAmmoNoDrop, but with life flask data.
        /// </summary>
        public GameObject SpawnLifeFlaskNoDrop(Vector3 position, int id, bool floating = true)
        {
            LifeFlaskData lifeFlask = ConfigManager.Instance.GetLifeFlask(id);
            GameObject dropObject = AssetBundleManager.GetRecycledGameObject("item/SpriteAutoPickupNoDropItem", true);
            dropObject.GetComponent<DropItemCmp>().Init(new ItemBase(lifeFlask, 1, ItemQuality.white));
            dropObject.transform.position = position;
            dropObject.transform.SetParent(this.DropRoot);
            dropObject.transform.localScale = new Vector3(lifeFlask.Scale, lifeFlask.Scale, dropObject.transform.localScale.z);
            dropObject.GetComponent<AutoPickupCmp>().EnableTrigger(true);
            HarmonicMove harmonicMove = dropObject.GetComponentInChildren<HarmonicMove>();
            harmonicMove.Origin = position;
            harmonicMove.enabled = floating;
            return dropObject;
        }

        /// <summary>
        /// Drops a manual-pickup blueprint and shows its light once the drop resolves.
        /// </summary>
        public void DropBlueprint(Vector3 position, Vector3 velocity, int id)
        {
            BlueprintLightContext lightContext = new BlueprintLightContext();
            ItemDataBase blueprintData = ConfigManager.Instance.GetBlueprintData(id);
            GameObject dropObject = AssetBundleManager.GetRecycledGameObject("item/SpineManualPickupDropItem", true);
            dropObject.GetComponent<DropItemCmp>().Init(new ItemBase(blueprintData, 1, ItemQuality.white));
            dropObject.transform.position = position;
            dropObject.transform.SetParent(this.DropRoot);
            dropObject.transform.localScale = new Vector3(blueprintData.Scale, blueprintData.Scale, dropObject.transform.localScale.z);
            lightContext.DropView = dropObject.GetComponent<DropItemCmp>();
            // DropItem runs only inside this check, so the light is chained to that same drop's
            // completion.
            if (ConfigManager.Instance.GetBlueprintData(id) != null)
            {
                this.DropItem(dropObject, velocity).WhenResolved(new System.Action(lightContext.ShowBlueprintLight));
            }
        }

        /// <summary>
        /// The caller supplies the built weapon item; it is passed as is to DropItemCmp.Init. The
        /// light is shown only after the drop promise resolves.
        /// </summary>
        public void DropManualItem(Vector3 position, Vector3 velocity, WeaponItem weapon)
        {
            ManualLightContext lightContext = new ManualLightContext();
            GameObject dropObject = AssetBundleManager.GetRecycledGameObject("item/SpriteManualPickupDropItem", true);
            dropObject.transform.position = position;
            dropObject.transform.SetParent(this.DropRoot);
            dropObject.transform.localScale = new Vector3(weapon.ItemDataBase.Scale, weapon.ItemDataBase.Scale, dropObject.transform.localScale.z);
            lightContext.DropView = dropObject.GetComponent<DropItemCmp>();
            lightContext.DropView.Init(weapon);
            this.DropItem(dropObject, velocity).WhenResolved(new System.Action(lightContext.ShowManualLight));
        }

        public void DropManualItem(Vector3 position, WeaponItem weapon)
        {
            this.DropManualItem(position, this.RandomDropVelocity(), weapon);
        }

        /// <summary>
        /// Builds one shining pickup per entry in kinds, at the matching index of positions, so
        /// positions needs at least kinds.Length entries. An entry whose switch branch leaves item
        /// null adds nothing, so the result can be shorter than kinds. Ornament state below is
        /// shared across all entries of one call.
        /// </summary>
        public List<ShiningItemPickupCmp> CreateShiningPickups(Vector3[] positions, ItemKind[] kinds)
        {
            List<ShiningItemPickupCmp> pickups = new List<ShiningItemPickupCmp>();
            int length = kinds.Length;
            // These three lists are built on the first Ornament entry and reused for later ones in
            // the same call.
            List<OrnamentData> ornamentPool = null;
            List<float> typeWeights = null;
            List<int> ornamentTypes = null;
            for (int i = 0; i < length; i++)
            {
                ItemBase item = null;
                switch (kinds[i])
                {
                    case ItemKind.Coin:
                    {
                        // Coin, LifeFlask and Ammo each draw an id from a MapSelect list of
                        // Id_Chance entries, weighted by Chance. Coin uses the second list,
                        // LifeFlask the first, Ammo the third.
                        List<Id_Chance> coinChances = ConfigManager.Instance.MapSelect.GetSecondIdChances();
                        float[] weights = new float[coinChances.Count];
                        for (int chanceIndex = 0; chanceIndex < coinChances.Count; chanceIndex++)
                        {
                            weights[chanceIndex] = coinChances[chanceIndex].Chance;
                        }
                        int pickedIndex = RandomHelper.WeightedIndex(weights);
                        item = new ItemBase(ConfigManager.Instance.GetCoinData(coinChances[pickedIndex].Id), 1, ItemQuality.white);
                        break;
                    }
                    case ItemKind.TempArmor:
                    {
                        ItemData tempArmorData = new ItemData {
                            Id = 0,
                            Name = "TempArmor",
                            Type = 9,
                            Texture = "item/临时护盾"
                        };
                        item = new ItemBase(tempArmorData, 1, ItemQuality.white);
                        break;
                    }
                    case ItemKind.LifeFlask:
                    {
                        List<Id_Chance> flaskChances = ConfigManager.Instance.MapSelect.GetFirstIdChances();
                        float[] weights = new float[flaskChances.Count];
                        for (int chanceIndex = 0; chanceIndex < flaskChances.Count; chanceIndex++)
                        {
                            weights[chanceIndex] = flaskChances[chanceIndex].Chance;
                        }
                        int pickedIndex = RandomHelper.WeightedIndex(weights);
                        item = new ItemBase(ConfigManager.Instance.GetLifeFlask(flaskChances[pickedIndex].Id), 1, ItemQuality.white);
                        break;
                    }
                    case ItemKind.Ammo:
                    {
                        List<Id_Chance> ammoChances = ConfigManager.Instance.MapSelect.GetThirdIdChances();
                        float[] weights = new float[ammoChances.Count];
                        for (int chanceIndex = 0; chanceIndex < ammoChances.Count; chanceIndex++)
                        {
                            weights[chanceIndex] = ammoChances[chanceIndex].Chance;
                        }
                        int pickedIndex = RandomHelper.WeightedIndex(weights);
                        item = new ItemBase(ConfigManager.Instance.GetAmmoData(ammoChances[pickedIndex].Id), 1, ItemQuality.white);
                        break;
                    }
                    case ItemKind.MaxArmor:
                    {
                        ItemData maxArmorData = new ItemData {
                            Id = 0,
                            Name = "Armor",
                            Type = 10,
                            Texture = "item/护盾上限"
                        };
                        item = new ItemBase(maxArmorData, 1, ItemQuality.white);
                        break;
                    }
                    case ItemKind.MaxLife:
                    {
                        ItemData maxLifeData = new ItemData {
                            Id = 0,
                            Name = "Life",
                            Type = 11,
                            Texture = "item/血量上限"
                        };
                        item = new ItemBase(maxLifeData, 1, ItemQuality.white);
                        break;
                    }
                    case ItemKind.Ornament:
                    {
                        // pick is captured by the predicates below, so Kind must be set before
                        // FindAll runs.
                        OrnamentPickContext pick = new OrnamentPickContext();
                        if (ornamentPool == null)
                        {
                            ornamentPool = new List<OrnamentData>();
                            // The pool holds every ornament of types 1 to 4, all queried with a
                            // second argument of 0.
                            ornamentPool.AddRange(Singleton<OrnamentCollection>.Instance.GetOrnamentsByType(1, 0));
                            ornamentPool.AddRange(Singleton<OrnamentCollection>.Instance.GetOrnamentsByType(2, 0));
                            ornamentPool.AddRange(Singleton<OrnamentCollection>.Instance.GetOrnamentsByType(3, 0));
                            ornamentPool.AddRange(Singleton<OrnamentCollection>.Instance.GetOrnamentsByType(4, 0));
                            // Type weights 10, 15, 45 and 30 line up one to one with types 1, 2, 3
                            // and 4 in ornamentTypes.
                            typeWeights = new List<float>(new float[] { 10f, 15f, 45f, 30f });
                            ornamentTypes = new List<int>(new int[] { 1, 2, 3, 4 });
                        }
                        // The chosen type's weight and entry are removed, so within one call each
                        // ornament type is picked at most once. For example, if type 3 is drawn
                        // first, later draws use the weights 10, 15 and 30 over types 1, 2 and 4.
                        int index = RandomHelper.WeightedIndex(typeWeights.ToArray());
                        pick.Kind = ornamentTypes[index];
                        typeWeights.RemoveAt(index);
                        ornamentTypes.RemoveAt(index);
                        pick.Ornament = null;
                        // Candidates are the remaining pool entries of the chosen type.
                        List<OrnamentData> candidates = ornamentPool.FindAll(new Predicate<OrnamentData>(pick.MatchesOrnamentType));
                        bool slotSteered = false;
                        // Only the first slot whose Kind equals the chosen type and that holds an
                        // item steers the choice. The loop breaks after it.
                        for (int j = 0; j < this.itemSlots.Length; j++)
                        {
                            SlotContext slotContext = new SlotContext {
                                Slot = this.itemSlots[j]
                            };
                            if ((pick.Kind == slotContext.Slot.Kind) && (slotContext.Slot.ItemId != -1))
                            {
                                // With the default chance of 0.9, Random.value below 0.9 gives the
                                // slot's own ornament, read from ConfigManager rather than from
                                // the pool.
                                if (UnityEngine.Random.value < slotContext.Slot.Chance)
                                {
                                    pick.Ornament = ConfigManager.Instance.GetOrnamentData(slotContext.Slot.ItemId);
                                }
                                else
                                {
                                    // Otherwise, the slot's ornament is removed from the
                                    // candidates before one is sampled, so the slot item cannot
                                    // come up on the failed roll.
                                    candidates.RemoveAll(new Predicate<OrnamentData>(slotContext.MatchesSlotItem));
                                    pick.Ornament = RandomHelper.SampleList<OrnamentData>(candidates, 1)[0];
                                }
                                slotSteered = true;
                                break;
                            }
                        }
                        if (!slotSteered)
                        {
                            pick.Ornament = RandomHelper.SampleList<OrnamentData>(candidates, 1)[0];
                        }
                        if (pick.Ornament != null)
                        {
                            // The chosen ornament is removed from the pool by Id, so later
                            // Ornament entries in this call cannot repeat it.
                            ornamentPool.RemoveAll(new Predicate<OrnamentData>(pick.MatchesOrnamentId));
                            // Ornament pickups take their quality from the ornament data; the
                            // other kinds are white.
                            item = new ItemBase(pick.Ornament, 1, (ItemQuality) pick.Ornament.Quality);
                        }
                        break;
                    }
                }
                if (item != null)
                {
                    pickups.Add(this.SpawnShiningPickup(positions[i], item, true));
                }
            }
            return pickups;
        }

        /// <summary>
        /// The object is configured, then deactivated before it is returned. The caller must call
        /// SetActive(true) to show it.
        /// </summary>
        public ShiningItemPickupCmp SpawnShiningPickup(Vector3 position, ItemBase item, bool floating = true)
        {
            GameObject dropObject = AssetBundleManager.GetRecycledGameObject("item/LightSpriteManualPickupNoDropItem", true);
            dropObject.transform.SetParent(this.DropRoot);
            dropObject.transform.position = position;
            dropObject.transform.localScale = new Vector3(item.ItemDataBase.Scale, item.ItemDataBase.Scale, dropObject.transform.localScale.z);
            dropObject.GetComponent<DropItemCmp>().Init(item);
            HarmonicMove harmonicMove = dropObject.GetComponentInChildren<HarmonicMove>();
            // The float origin is the world point 0.68 units up the HarmonicMove transform's local
            // Y axis, so it tracks that transform's rotation and scale.
            harmonicMove.Origin = harmonicMove.transform.localToWorldMatrix.MultiplyPoint3x4(new Vector3(0f, 0.68f, 0f));
            harmonicMove.enabled = floating;
            ShiningItemPickupCmp pickup = dropObject.GetComponent<ShiningItemPickupCmp>();
            dropObject.SetActive(false);
            return pickup;
        }

        /// <summary>
        /// Returns index 0, 1 or 2, drawn by RandomHelper.WeightedIndex from the weights 90, 9 and
        /// 1.
        /// </summary>
        public int RollItemKind() => 
            RandomHelper.WeightedIndex(new float[] { 90f, 9f, 1f });

        /// <summary>
        /// An unknown weaponId, where the data lookup returns null, drops nothing.
        /// </summary>
        public void DropWeapon(int weaponId, int count, int level, Vector3 position, Vector3 velocity)
        {
            WeaponData weaponData = ConfigManager.Instance.GetWeaponData(weaponId);
            if (weaponData != null)
            {
                WeaponItem weapon;
                // WeaponType 0 builds a GunItem; every other value builds a SwordItem from the
                // same data, cast with as.
                if (weaponData.WeaponType == 0)
                {
                    weapon = new GunItem(weaponData as GunData, count, (ItemQuality) weaponData.Quality, level);
                }
                else
                {
                    weapon = new SwordItem(weaponData as SwordData, count, (ItemQuality) weaponData.Quality, level);
                }
                // Intrinsic abilities are loaded before the item goes to DropManualItem, which
                // passes it straight into Init.
                weapon.LoadIntrinsicAbilities();
                this.DropManualItem(position, velocity, weapon);
            }
        }

        public void DropWeapon(int weaponId, int count, int level, Vector3 position)
        {
            this.DropWeapon(weaponId, count, level, position, this.RandomDropVelocity());
        }

        /// <summary>
        /// Builds a new ornament Item with white quality and level 0, drops it, shows its light on
        /// landing, and records an analytics event. It returns the dropped object.
        /// </summary>
        public GameObject DropOrnament(Vector3 position, int id, Vector3 velocity)
        {
            OrnamentDropContext dropContext = new OrnamentDropContext();
            OrnamentData ornamentData = ConfigManager.Instance.GetOrnamentData(id);
            dropContext.Drop = AssetBundleManager.GetRecycledGameObject("item/SpriteManualPickupDropItem", true);
            Rebellion.Item.Item item = new Rebellion.Item.Item(ornamentData, 1, ItemQuality.white, 0);
            item.LoadIntrinsicAbilities();
            dropContext.Drop.GetComponent<DropItemCmp>().Init(item);
            dropContext.Drop.transform.position = position;
            dropContext.Drop.transform.SetParent(this.DropRoot);
            dropContext.Drop.transform.localScale = new Vector3(ornamentData.Scale, ornamentData.Scale, dropContext.Drop.transform.localScale.z);
            this.DropItem(dropContext.Drop, velocity).WhenResolved(new System.Action(dropContext.ShowDropLight));
            // The event carries the raw ornament name under ornament_id and its translated name
            // under ornament.
            string eventID = StatTracker.Instance.DropOrnamentMessage;
            Dictionary<string, object> attributes = new Dictionary<string, object>();
            attributes.Add("ornament_id", ornamentData.Name);
            attributes.Add("ornament", LocalizationManager.Translate(ornamentData.Name));
            AnalyticsTracker.Event(eventID, attributes);
            return dropContext.Drop;
        }

        /// <summary>
        /// Drops an existing Item. The config lookup by item.Id only supplies the scale and the
        /// analytics names. With silent set, the event is skipped.
        /// </summary>
        public GameObject DropOrnament(Vector2 position, Rebellion.Item.Item item, Vector3 velocity, bool silent = false)
        {
            OrnamentManualDropContext dropContext = new OrnamentManualDropContext();
            OrnamentData ornamentData = ConfigManager.Instance.GetOrnamentData(item.Id);
            dropContext.Drop = AssetBundleManager.GetRecycledGameObject("item/SpriteManualPickupDropItem", true);
            dropContext.Drop.GetComponent<DropItemCmp>().Init(item);
            // The Vector2 position converts to a Vector3 with Z 0.
            dropContext.Drop.transform.position = position;
            dropContext.Drop.transform.SetParent(this.DropRoot);
            dropContext.Drop.transform.localScale = new Vector3(ornamentData.Scale, ornamentData.Scale, dropContext.Drop.transform.localScale.z);
            this.DropItem(dropContext.Drop, velocity).WhenResolved(new System.Action(dropContext.ShowDropLight));
            if (!silent)
            {
                string eventID = StatTracker.Instance.DropOrnamentMessage;
                Dictionary<string, object> attributes = new Dictionary<string, object>();
                attributes.Add("ornament_id", ornamentData.Name);
                attributes.Add("ornament", LocalizationManager.Translate(ornamentData.Name));
                AnalyticsTracker.Event(eventID, attributes);
            }
            return dropContext.Drop;
        }

        /// <summary>
        /// The Vector2 converts to a Vector3 with Z 0 when passed on.
        /// </summary>
        public GameObject DropOrnament(Vector2 position, int id) => 
            this.DropOrnament(position, id, this.RandomDropVelocity());

        public GameObject DropOrnament(Vector2 position, Rebellion.Item.Item item, bool silent = false) => 
            this.DropOrnament(position, item, this.RandomDropVelocity(), silent);

        /// <summary>
        /// Ability items take their quality from the ability data. Their light is shown after the
        /// drop resolves, and unless silent is set an event is sent with the raw and translated
        /// names.
        /// </summary>
        public void DropAbility(Vector2 position, int id, Vector3 velocity, bool silent = false)
        {
            AbilityDropContext dropContext = new AbilityDropContext();
            RandomItemAbilityData randomItemAbilityData = ConfigManager.Instance.GetRandomItemAbilityData(id);
            dropContext.Drop = AssetBundleManager.GetRecycledGameObject("item/SpriteManualPickupDropItem", true);
            ItemBase item = new ItemBase(randomItemAbilityData, 1, (ItemQuality) randomItemAbilityData.Quality);
            dropContext.Drop.GetComponent<DropItemCmp>().Init(item);
            dropContext.Drop.transform.position = position;
            dropContext.Drop.transform.SetParent(this.DropRoot);
            dropContext.Drop.transform.localScale = new Vector3(randomItemAbilityData.Scale, randomItemAbilityData.Scale, dropContext.Drop.transform.localScale.z);
            this.DropItem(dropContext.Drop, velocity).WhenResolved(new System.Action(dropContext.ShowAbilityLight));
            if (!silent)
            {
                string eventID = StatTracker.Instance.DropAbilityMessage;
                Dictionary<string, object> attributes = new Dictionary<string, object>();
                attributes.Add("ability_id", randomItemAbilityData.Name);
                attributes.Add("ability", LocalizationManager.Translate(randomItemAbilityData.Name));
                AnalyticsTracker.Event(eventID, attributes);
            }
        }

        /// <summary>
        /// Always sends the analytics event, since silent is passed as false.
        /// </summary>
        public void DropAbility(Vector2 position, int id)
        {
            this.DropAbility(position, id, this.RandomDropVelocity(), false);
        }

        /// <summary>
        /// Places the ability at rest, with no drop and no trigger change, and always sends the
        /// ability analytics event.
        /// </summary>
        public GameObject SpawnAbilityNoDrop(Vector3 position, int id, bool floating = true)
        {
            RandomItemAbilityData randomItemAbilityData = ConfigManager.Instance.GetRandomItemAbilityData(id);
            GameObject dropObject = AssetBundleManager.GetRecycledGameObject("item/SpriteManualPickupNoDropItem", true);
            dropObject.GetComponent<DropItemCmp>().Init(new ItemBase(randomItemAbilityData, 1, (ItemQuality) randomItemAbilityData.Quality));
            dropObject.transform.position = position;
            dropObject.transform.SetParent(this.DropRoot);
            dropObject.transform.localScale = new Vector3(randomItemAbilityData.Scale, randomItemAbilityData.Scale, dropObject.transform.localScale.z);
            HarmonicMove harmonicMove = dropObject.GetComponentInChildren<HarmonicMove>();
            harmonicMove.Origin = position;
            harmonicMove.enabled = floating;
            string eventID = StatTracker.Instance.DropAbilityMessage;
            Dictionary<string, object> attributes = new Dictionary<string, object>();
            attributes.Add("ability_id", randomItemAbilityData.Name);
            attributes.Add("ability", LocalizationManager.Translate(randomItemAbilityData.Name));
            AnalyticsTracker.Event(eventID, attributes);
            return dropObject;
        }

        /// <summary>
        /// Ornament counterpart of SpawnAbilityNoDrop, with quality taken from the ornament data.
        /// It always sends the ornament event.
        /// </summary>
        public GameObject SpawnOrnamentNoDrop(Vector3 position, int id, bool floating = true)
        {
            OrnamentData ornamentData = ConfigManager.Instance.GetOrnamentData(id);
            GameObject dropObject = AssetBundleManager.GetRecycledGameObject("item/SpriteManualPickupNoDropItem", true);
            dropObject.GetComponent<DropItemCmp>().Init(new ItemBase(ornamentData, 1, (ItemQuality) ornamentData.Quality));
            dropObject.transform.position = position;
            dropObject.transform.SetParent(this.DropRoot);
            dropObject.transform.localScale = new Vector3(ornamentData.Scale, ornamentData.Scale, dropObject.transform.localScale.z);
            HarmonicMove harmonicMove = dropObject.GetComponentInChildren<HarmonicMove>();
            harmonicMove.Origin = position;
            harmonicMove.enabled = floating;
            string eventID = StatTracker.Instance.DropOrnamentMessage;
            Dictionary<string, object> attributes = new Dictionary<string, object>();
            attributes.Add("ornament_id", ornamentData.Name);
            attributes.Add("ornament", LocalizationManager.Translate(ornamentData.Name));
            AnalyticsTracker.Event(eventID, attributes);
            return dropObject;
        }

        /// <summary>
        /// The soul piece data is built inline with only a texture and a type. It drops with a
        /// pickup radius of 3 and no trail.
        /// </summary>
        public void DropSoulPiece(Vector2 position, Vector3 velocity)
        {
            SoulPieceData data = new SoulPieceData {
                Texture = "item/soul_piece",
                Type = 7
            };
            GameObject dropObject = AssetBundleManager.GetRecycledGameObject("item/SpriteAutoPickupDropItem", true);
            ItemBase item = new ItemBase(data, 1, ItemQuality.white);
            dropObject.GetComponent<DropItemCmp>().Init(item);
            dropObject.GetComponent<AutoPickupCmp>().SetPickupRadius(3f);
            dropObject.transform.position = position;
            dropObject.transform.SetParent(this.DropRoot);
            dropObject.transform.localScale = new Vector3(data.Scale, data.Scale, dropObject.transform.localScale.z);
            this.DropItem(dropObject, velocity);
        }

        public void DropSoulPiece(Vector2 position)
        {
            this.DropSoulPiece(position, this.RandomDropVelocity());
        }

        /// <summary>
        /// Marks every slot empty again. Writing through the array index changes the stored struct
        /// itself; a foreach copy would not.
        /// </summary>
        public void ResetSlots()
        {
            for (int i = 0; i < this.itemSlots.Length; i++)
            {
                this.itemSlots[i].ItemId = -1;
            }
        }

        /// <summary>
        /// Fills the first slot whose Kind matches, but only when that slot is empty. Returns false
        /// if there is no slot of that kind or it already holds an id. For example, TryFillSlot(4,
        /// 12) succeeds once, then returns false until ResetSlots runs.
        /// </summary>
        public bool TryFillSlot(int kind, int id)
        {
            KindMatchContext match = new KindMatchContext {
                Kind = kind
            };
            // FindIndex returns -1 when no slot has this kind, which is checked before indexing.
            int slotIndex = Array.FindIndex<ItemSlot>(this.itemSlots, new Predicate<ItemSlot>(match.MatchesKind));
            if ((slotIndex == -1) || (this.itemSlots[slotIndex].ItemId != -1))
            {
                return false;
            }
            this.itemSlots[slotIndex].ItemId = id;
            return true;
        }

        /// <summary>
        /// Holds the descending comparison and a static cache for its delegate.
        /// </summary>
        [Serializable]
        private sealed class SortComparer
        {
            public static readonly DropSpawner.SortComparer Instance = new DropSpawner.SortComparer();
            public static Comparison<KeyValuePair<int, int>> CachedComparison;

            /// <summary>
            /// Subtraction gives a positive result when right has the larger value, which puts
            /// larger values first. For example, comparing values 5 and 10 gives 10 - 5 = 5, so the
            /// 10 pair sorts ahead of the 5 pair.
            /// </summary>
            internal int CompareByValueDescending(KeyValuePair<int, int> left, KeyValuePair<int, int> right) => 
                right.Value - left.Value;
        }

        /// <summary>
        /// Holds the pickup and completion promise for one DropItem call until the drop resolves.
        /// </summary>
        private sealed class DropItemContext
        {
            public APickupCmp Pickup;
            public Promise Completion;

            internal void ActivatePickup()
            {
                this.Pickup.EnableTrigger(true);
                this.Completion.Fulfill();
            }
        }

        /// <summary>
        /// Keeps one coin's trail and follower so the Picked handler can release them.
        /// </summary>
        private sealed class CoinTrailContext
        {
            public FollowTarget Follower;
            public GameObject Trail;

            /// <summary>
            /// Clears the follow target first, so the trail stops tracking the coin before being
            /// despawned 0.2 s later.
            /// </summary>
            internal void ReleaseTrail(Unit2 unit, DropItemCmp dropItem)
            {
                this.Follower.Target = null;
                TrashMan.despawnAfterDelay(this.Trail, 0.2f);
            }
        }

        /// <summary>
        /// Same release behaviour as CoinTrailContext, used by SpawnSpreadCoins.
        /// </summary>
        private sealed class SpreadTrailContext
        {
            public FollowTarget Follower;
            public GameObject Trail;

            internal void ReleaseTrail(Unit2 unit, DropItemCmp dropItem)
            {
                this.Follower.Target = null;
                TrashMan.despawnAfterDelay(this.Trail, 0.2f);
            }
        }

        /// <summary>
        /// Same release behaviour as CoinTrailContext, used by DropAmmo.
        /// </summary>
        private sealed class AmmoTrailContext
        {
            public FollowTarget Follower;
            public GameObject Trail;

            internal void ReleaseTrail(Unit2 unit, DropItemCmp dropItem)
            {
                this.Follower.Target = null;
                TrashMan.despawnAfterDelay(this.Trail, 0.2f);
            }
        }

        /// <summary>
        /// Same release behaviour as CoinTrailContext, used by DropTempArmor.
        /// </summary>
        private sealed class ArmorTrailContext
        {
            public FollowTarget Follower;
            public GameObject Trail;

            internal void ReleaseTrail(Unit2 unit, DropItemCmp dropItem)
            {
                this.Follower.Target = null;
                TrashMan.despawnAfterDelay(this.Trail, 0.2f);
            }
        }

        /// <summary>
        /// Holds the blueprint's DropItemCmp so ShowLight can run when the drop promise resolves.
        /// </summary>
        private sealed class BlueprintLightContext
        {
            public DropItemCmp DropView;

            internal void ShowBlueprintLight()
            {
                this.DropView.ShowLight();
            }
        }

        /// <summary>
        /// Holds a manual item's DropItemCmp so ShowLight can run when the drop promise resolves.
        /// </summary>
        private sealed class ManualLightContext
        {
            public DropItemCmp DropView;

            internal void ShowManualLight()
            {
                this.DropView.ShowLight();
            }
        }

        /// <summary>
        /// Predicate state for TryFillSlot's slot search by Kind.
        /// </summary>
        private sealed class KindMatchContext
        {
            public int Kind;

            internal bool MatchesKind(DropSpawner.ItemSlot slot) => 
                (slot.Kind == this.Kind);
        }

        /// <summary>
        /// Shared state for one ornament pick. Kind filters candidates by type, and Ornament must
        /// be set before MatchesOrnamentId runs.
        /// </summary>
        private sealed class OrnamentPickContext
        {
            public int Kind;
            public OrnamentData Ornament;

            internal bool MatchesOrnamentId(OrnamentData ornament) => 
                (ornament.Id == this.Ornament.Id);

            internal bool MatchesOrnamentType(OrnamentData ornament) => 
                (ornament.OrnamentType == this.Kind);
        }

        /// <summary>
        /// Holds a copy of one slot, since ItemSlot is a struct, so candidates equal to its ItemId
        /// can be removed.
        /// </summary>
        private sealed class SlotContext
        {
            public DropSpawner.ItemSlot Slot;

            internal bool MatchesSlotItem(OrnamentData ornament) => 
                (ornament.Id == this.Slot.ItemId);
        }

        /// <summary>
        /// Holds the dropped object; GetComponent runs when the promise resolves, not when this
        /// context is set up.
        /// </summary>
        private sealed class OrnamentDropContext
        {
            public GameObject Drop;

            internal void ShowDropLight()
            {
                this.Drop.GetComponent<DropItemCmp>().ShowLight();
            }
        }

        /// <summary>
        /// Same deferred light call as OrnamentDropContext, used by the overload that takes an
        /// existing Item.
        /// </summary>
        private sealed class OrnamentManualDropContext
        {
            public GameObject Drop;

            internal void ShowDropLight()
            {
                this.Drop.GetComponent<DropItemCmp>().ShowLight();
            }
        }

        /// <summary>
        /// Deferred light call for DropAbility.
        /// </summary>
        private sealed class AbilityDropContext
        {
            public GameObject Drop;

            internal void ShowAbilityLight()
            {
                this.Drop.GetComponent<DropItemCmp>().ShowLight();
            }
        }

        /// <summary>
        /// Kind is matched against an ornament type. ItemId is -1 when the slot is empty. Chance is
        /// compared against Random.value, from 0 to 1.
        /// </summary>
        public struct ItemSlot
        {
            public int Kind;
            public int ItemId;
            public float Chance;
        }
    }
}

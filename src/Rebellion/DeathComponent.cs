/*
 * Runs the death and removal sequence for a unit. Die raises Dying, marks the unit through
 * IsActive and tells every IBulletEvents plus the Died and KilledBy subscribers. It reports hero
 * deaths in Normal and Boss rooms to analytics. It then removes the unit, either after the death
 * animation's promise resolves or at once. DestroySelf tells every IDestroyListener and Destroyed
 * subscriber, fades a visible Spine model for one second if there is one, and then pools or
 * destroys the GameObject depending on Recycled.
 */
using DG.Tweening;
using Promises;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rebellion
{
    public class DeathComponent : UnitComponent
    {
        /// <summary>
        /// When true, removal hands the GameObject to TrashMan.despawn instead of Destroy, and the
        /// same flag is passed to every IDestroyListener.
        /// </summary>
        public bool Recycled;
        /// <summary>
        /// When false, Die still raises all death notifications but never calls DestroySelf, so the
        /// object stays in the scene.
        /// </summary>
        public bool DestoryOnDeath = true;

        //单位动画播放控制
        private ModelCmp unitAni;
        //是否由动画
        private bool hasAni;
        //死亡事件
        public event Action<Unit2> Dying;
        public event Action<Unit2> Died;
        public event Action<Unit2, Unit2> KilledBy;
        public event Action<Unit2> Destroyed;

        /// <summary>
        /// Caches the model once; hasAni gates both the death animation in Die and the Spine fade
        /// in DestroySelf.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            unitAni = GetComponent<ModelCmp>();
            hasAni = unitAni != null;
        }

        /// <summary>
        /// 死亡接口,做一些死亡前动作
        /// </summary>
        /// <param name="attacker">攻击者</param>
        /// <param name="bul">击中的子弹</param>
        /// <param name="playAni">是否播放死亡动画</param>
        public virtual void Die(BulletData bul = null, Unit2 attacker = null, bool playAni = true)
        {
            // IsActive serves as the dead marker here: once it is set below, repeated Die calls
            // return at once and raise nothing again.
            if (controller.Unit.IsActive)
                return;

            Dying?.Invoke(controller.Unit);
            //标记为已经死亡
            controller.Unit.IsActive = true;
            //通知所有组件我要死了, 执行死亡事件
            NotifyDead(attacker); //先执行通知事件再执行死亡动画
            // Only hero deaths are reported to analytics, and only in Normal or Boss rooms; other
            // room kinds send nothing.
            if (controller.Unit.Kind == UnitKind2.Hero)
            {
                MapSystem mapSystem = MapSystem.Instance2;
                Room chapter = mapSystem.Maps.CurrentRoom;
                if (chapter.Kind == MapCellType.Normal)
                {
                    string eventId = StatTracker.Instance.HeroDieMessage;
                    // The chapter value is ChapterIndex-RegionIndex, so 3 and 2 give "3-2"; the
                    // monster entry reads Names at UnitThreshold - 1, so UnitThreshold must lie
                    // between 1 and the length of Names.
                    var dic = new Dictionary<string, object>
                    {
                        { "user_id", PlayerProfile.Instance.DeviceId },
                        {"hero_id", controller.Unit.Rank },
                        { "monsters_order_id", chapter.Names[chapter.UnitThreshold - 1] },
                        {"chapter",  mapSystem.ChapterIndex+"-"+mapSystem.RegionIndex}
                    };
                    Umeng.AnalyticsTracker.TrackEvent(eventId, dic);
                }

                if (chapter.Kind == MapCellType.Boss)
                {
                    string eventId = StatTracker.Instance.DefeatByBossMessage;
                    var dic = new Dictionary<string, object>
                    {
                        { "user_id", PlayerProfile.Instance.DeviceId },
                        {"hero_id", controller.Unit.Rank },
                        { "boss_id", LocalizationManager.Translate(chapter.Boss.Name) },
                    };
                    Umeng.AnalyticsTracker.TrackEvent(eventId, dic);
                }
            }

            //播放完死亡动画则销毁单位
            if (hasAni && playAni)
            {
                //播放死亡动画
                var promise = unitAni.PlayDieAnimaition(bul);
                // With an animation, destruction waits for the animation promise; with
                // DestoryOnDeath false the animation plays and the unit is left in place.
                if (DestoryOnDeath)
                {
                    promise.Then(OnFinshDieAni);
                }
            }
            else
            {
                // With no model or playAni false, destruction happens in the same call, after all
                // death events have already fired.
                if (DestoryOnDeath)
                {
                    //直接清理掉组件和自身
                    DestroySelf();
                }

            }

        }

        //处理死亡带来的事件通知
        protected void NotifyDead(Unit2 attacker = null)
        {
            // Each IBulletEvents on the object gets OnDead before the Died and KilledBy events are
            // raised.
            var applyDataList = GetComponents<IBulletEvents>();
            if (applyDataList != null)
            {
                foreach (var data in applyDataList)
                {
                    data.OnDead(controller.Unit, attacker);
                }
            }
            if (Died != null)
            {
                // An exception from a Died handler is logged with the unit Rank and stack trace so
                // the rest of the death sequence still runs.
                try
                {
                    Died.Invoke(controller.Unit);
                }
                catch (Exception ex)
                {
                    Debug.LogErrorFormat("{0} DieEvent exception {1} {2}", controller.Unit.Rank, ex.Message,ex.StackTrace);
                }
            }
            if (KilledBy != null)
            {
                // attacker is null when Die was called without one.
                KilledBy.Invoke(controller.Unit, attacker);
            }
        }
        //动画播完之后通知销毁
        private void OnFinshDieAni(bool b)
        {
            DestroySelf();
        }

        //销毁自身,处理销毁带来的通知
        protected void DestroySelf()
        {
            //通知所有组件我要销毁了
            var applyDataList = GetComponents<IDestroyListener>();
            // Listeners receive Recycled so they can tell pooling apart from real destruction.
            if (applyDataList != null)
            {
                foreach (var data in applyDataList)
                {
                    data.OnDestroyed(controller.Unit, Recycled);
                }
            }

            if (Destroyed != null)
            {
                try
                {
                    Destroyed.Invoke(controller.Unit);
                }
                catch (Exception ex)
                {
                    Debug.LogErrorFormat("{0} DestroyEvent exception {1}", controller.Unit.Rank, ex.Message);
                }
            }

            //死亡销毁体现
            if (DestoryOnDeath)
            {
                // A Spine model that is still visible fades out over one second before release; in
                // both branches ResetColor runs before the object is pooled or destroyed.
                if (hasAni && unitAni is ModelSpineCmp sp)
                {
                    if (sp.ModelRoot.activeInHierarchy)
                    {
                        var tr = sp.SmoothHide(1);
                        tr.Then(
                        (s) =>
                        {
                            sp.ResetColor();
                            if (Recycled)
                            {
                                TrashMan.despawn(gameObject);
                            }
                            else
                            {
                                Destroy(gameObject);
                            }

                        });
                    }
                    else
                    {
                        sp.ResetColor();
                        if (Recycled)
                        {
                            TrashMan.despawn(gameObject);
                        }
                        else
                        {
                            Destroy(gameObject);
                        }
                    }
                }
                else
                {
                    if (Recycled)
                    {
                        TrashMan.despawn(gameObject);
                    }
                    else
                    {
                        Destroy(gameObject);
                    }
                }

            }

            // Clearing these handlers means a recycled instance starts with no Dying, Died or
            // Destroyed subscribers from its previous life.
            Dying = null;
            Died = null;
            Destroyed = null;
        }
    }
}

/*
 * Once Init is called, spawns a stream of bullets at Center and keeps a list of them so it can
 * kill them later. From DelayTime after each enable, a listed bullet whose collider enters or
 * leaves this object's trigger is dropped from the list and killed through its BulletDieCmp. When
 * OnDead runs, every bullet still listed is killed. Start reads the owner from the controller of
 * the BulletCmp on this same object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
namespace Rebellion
{
    public class BulletCollOwnerDispose : MonoBehaviour, IInitializable, IBulletEvents
    {
        /// <summary>
        /// Seconds after OnEnable before trigger contacts start killing bullets.
        /// </summary>
        public float DelayTime = 0.5f;
        public int BulletCount = 17;
        public float Interval = 0.05f;
        public int BulletId = 15041;
        public int BulletDamage = 1;
        public Transform Center;
        public UnitKind Team;
        public Unit2 _unit;
        bool _enable = false;
        Unit2 _owner;

        List<BulletCmp> bulletCmps = new List<BulletCmp>();

        private void Start()
        {
            UnitController uc = GetComponent<BulletCmp>().Controller;
            if (uc)
            {
                _owner = uc.Owner;
            }
        }
        IEnumerator WaitAndEnable(float time)
        {
            yield return new WaitForSeconds(time);
            _enable = true;
        }
        private void OnEnable()
        {
            StartCoroutine(WaitAndEnable(DelayTime));
        }
        private void OnDisable()
        {
            _enable = false;
        }
        private void OnTriggerEnter2D(Collider2D collision)
        {
            Coll(collision);
        }
        private void OnTriggerExit2D(Collider2D collision)
        {
            Coll(collision);
        }
        private void Coll(Collider2D collision)
        {
            // Contacts before the delay ends, or after OnDisable, are ignored.
            if (!_enable)
            {
                return;
            }
            if (!collision.CompareTag(Tags.BulletTag))
            {
                return;
            }
            // The tagged collider may sit on a child object, so the BulletCmp is searched for up
            // the hierarchy.
            var b = collision.gameObject.GetComponentInParent<BulletCmp>();
            if (b == null)
            {
                return;
            }

            // Only bullets this component spawned are killed. Each one is removed from the list
            // first, so OnDead cannot kill the same bullet again.
            if (bulletCmps.IndexOf(b) != -1)
            {
                bulletCmps.Remove(b);
                var bdc = b.GetComponent<BulletDieCmp>();
                if (bdc != null)
                {
                    bdc.Die(null, null, true);
                }
            }
        }
        private void OnCollisionEnter2D(Collision2D collision)
        {
        }
        public void Init(Unit2 uni)
        {
            _unit = uni;
            Create();
        }

        private void Create()
        {
            StartCoroutine(CreateBullet());
        }
        IEnumerator CreateBullet()
        {
            var bulletCfg = ConfigManager.Instance.GetBulletData(this.BulletId);
            var ownerPos = this.Center.position;
            // The offset passed is always zero, so each bullet spawns at Center's current world
            // position. It is rotated to face away from ownerPos, the Center position captured
            // when the coroutine began. If Center has not moved, the direction is zero and Atan2
            // gives 0 degrees.
            System.Action<Vector2> CreateFunc = (Vector2 offset) =>
            {
                Matrix4x4 mat = Center.localToWorldMatrix;
                UnitController b = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(bulletCfg.Prefab, bulletCfg.Id, Team, mat.MultiplyPoint3x4(offset));
                Vector2 dir = Vector2.right;
                dir = b.transform.position - ownerPos;
                float a = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
                b.transform.rotation = Quaternion.Euler(0, 0, a);
                BulletCmp bc = b.GetComponent<BulletCmp>();
                bulletCmps.Add(bc);
                b.Owner = _unit;
                bc.Damage = BulletDamage;
                bc.AdjustShadowPosition(0.75f);
                bc.StartBulletWithoutMove();
            };
            // An Interval of zero or less spawns no bullets.
            if (Interval > 0)
            {
                for (int i = 0; i < BulletCount; ++i)
                {
                    CreateFunc.Invoke(Vector3.zero);
                    yield return new WaitForSeconds(this.Interval);
                    int iBonusDeal = 0;
                    // When a frame lasts longer than Interval, extra bullets are spawned to catch
                    // up. Example: Interval 0.05 and deltaTime 0.12 give (int)2.4 - 1 = 1 bonus.
                    // The inner loop spawns one more bullet, --i undoes its last increment, and
                    // the outer ++i then leaves i two ahead, so the extra bullet counts against
                    // BulletCount.
                    if (this.Interval < Time.deltaTime)
                    {
                        if ((iBonusDeal = (int)(Time.deltaTime / this.Interval) - 1) > 0)
                        {
                            for (int iCount = i + iBonusDeal; i++ < iCount && i < BulletCount;)
                            {
                                CreateFunc.Invoke(Vector3.zero);
                            }
                            --i;
                        }
                    }
                }
            }
            yield return new WaitForSeconds(this.Interval);
        }

        public IEnumerator WaitForTime(float time, System.Action action)
        {
            yield return new WaitForSeconds(time);
            action();
        }

        public void OnDead(Unit2 unit, Unit2 killer)
        {
            if (bulletCmps.Count > 0)
            {
                // RemoveAt(i--) keeps the index at 0, so the loop empties the list front to back.
                // Destroyed (null) entries are dropped without a Die call.
                for (int i = 0; i < bulletCmps.Count; ++i)
                {
                    BulletCmp b = bulletCmps[i];
                    bulletCmps.RemoveAt(i--);
                    if (b == null)
                        continue;
                    var bdc = b.GetComponent<BulletDieCmp>();
                    if (bdc != null)
                    {
                        bdc.Die(null, null, true);
                    }
                }
            }
        }
    }
}

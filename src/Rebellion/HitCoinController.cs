/*
 * Runs a coin-thief room event. Start disables the portal's collider, mirrors the portal across x
 * half the time, spawns five dormant thieves and listens for map entry. When the hero enters this
 * room, Plot wakes the thieves, and the coroutine then enables the portal, sends every thief
 * toward it, opens the doors and spawns one more thief per second for the remaining budget.
 * Thieves that reach the portal play an animation and die, and each carries a CoinThiefCmp sized
 * from the chapter tables.
 */
using DG.Tweening;
using Rebellion;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rebellion
{

    public class HitCoinController : MonoBehaviour
    {
        public GameObject portal;

        /// <summary>
        /// Max health per thief, indexed by chapter index; both tables need an entry for every
        /// chapter the event can appear in.
        /// </summary>
        int[] CoinTotal = { 150, 250, 350, 400 };
        /// <summary>
        /// Health lost per coin group, so a thief with 150 health at 75 per group drops 2 groups.
        /// </summary>
        int[] OneCoinHurt = { 75, 84, 88, 80 };
        private UnitController hero;
        int enemyId = 10079;
        int groups = 10;
        /// <summary>
        /// Total thief budget; Start spends 5 of it on the initial spawn.
        /// </summary>
        int time = 10;
        private bool released = false;
        List<UnitController> thieves = new List<UnitController>();
        void Start()
        {
            portal.GetComponent<Collider2D>().enabled = false;
            if (UnityEngine.Random.Range(0, 100) < 50)
            {
                Vector3 pos = portal.transform.localPosition;
                pos.x = -pos.x;
                portal.transform.localPosition = pos;
            }
            GameController.Instance.MapEntered += Plot;
            GenerateThiefs(5);
            // 10 - 5 leaves 5, so the coroutine spawns five more thieves, one per second.
            time -= 5;
        }
        public void ThiefEnterPortal(UnitController uc)
        {
            // Only thieves spawned by this controller are handled; other creeps pass through.
            if (thieves.Contains(uc))
            {
                var dc = uc.GetComponent<DeathComponent>();
                uc.GetComponentInChildren<AnimationController>().PlayAnimationWithPromise("song", false, 1f).Then(_ => dc.Die(null, null, false));
                
            }
        }
        private void OnTriggerExit2D(Collider2D collision)
        {

            UnitController uc = collision.GetComponentInParent<UnitController>();
            if (uc && uc.Data.Kind == UnitKind2.Hero)
            {
                hero = null;
            }
        }

        private void GenerateThiefs(int groups)
        {
            var gi = MapSystem.Instance2.Maps.FindRoomAt(transform.position);
            Room mapSize = MapSystem.Instance2.Maps.GetRoom(gi);
            var rect = mapSize.WorldBounds;
            float lb = mapSize.LeftDoor.WorldRect.width;
            float rb = mapSize.RightDoor.WorldRect.width;
            float tb = mapSize.TopDoor.WorldRect.height;
            float bb = mapSize.BottomDoor.WorldRect.height;
            // Shrinks the room bounds by the door thickness on each side so spawn points stay
            // inside the walls; a 20-unit-wide room with 1-unit side doors leaves an 18-unit x
            // range.
            rect.position += new Vector2(lb, bb);
            rect.size -= new Vector2(lb + rb, tb + bb);
            Vector3 minSize = rect.min;
            Vector3 maxSize = rect.max;
            for (int i = 0; i < groups; i++)
            {
                Vector2 position = new Vector2(UnityEngine.Random.Range(minSize.x, maxSize.x), UnityEngine.Random.Range(minSize.y, maxSize.y));
                UnitController u = UnitSpawnMgr.Instance.SpawnCreep(enemyId, position, gi, UnitKind.Creep, false);
                if (u)
                {
                    thieves.Add(u);
                    // Thieves start without AI and stay passive until Plot or the release branch
                    // turns it back on.
                    u.gameObject.GetComponent<AiBrain>().enabled = false;
                    Health2 hc = u.Data.FindComponent<Health2>();
                    hc.Max = CoinTotal[MapSystem.Instance2.ChapterIndex];
                    hc.Current = hc.Max;
                    u.GetComponent<CoinThiefCmp>().SetOneCoinHurt(OneCoinHurt[MapSystem.Instance2.ChapterIndex]);
                    // Hidden until the spawn animation finishes, then shown again.
                    u.gameObject.SetActive(false);

                    ModelSpineCmp sk = u.GetComponent<ModelSpineCmp>();

                    sk.PlaySpawnAnimation().Then((_) => u.gameObject.SetActive(true));
                    // Thieves spawned after release skip the dormant stage, waking and heading to
                    // the portal at once.
                    if (released)
                    {
                        sk.PlayAnimation("attack2", false, true).Then((_) =>
                        {
                            u.gameObject.GetComponent<AiBrain>().enabled = true;
                            u.Data.RemoveStatus(UnitState2.DamageImmue);
                        });
                        u.GetComponent<MoveToPointCmp>().SetPoint(portal.transform.position);
                    }
                }
            }
        }

        IEnumerator CoroutineFunc()
        {
            yield return new WaitForSeconds(0.2f);
            // Enabled only after the short delay that follows the wake animations starting.
            portal.GetComponent<Collider2D>().enabled = true;
            for (int i = 0; i < thieves.Count; i++)
            {
                thieves[i].GetComponent<MoveToPointCmp>().SetPoint(portal.transform.position);
            }
            // The minimap is shown once the doors finish opening.
            MapSystem.Instance2.OpenCurrentMapDoors().Then(() => GameController.Instance.MiniMapShown = true);
            released = true;
            yield return new WaitForSeconds(1.0f);
            while (time > 0)
            {
                --time;
                GenerateThiefs(1);
                yield return new WaitForSeconds(1.0f);
            }
        }
        void Plot()
        {
            // MapEntered fires for every room, so only entry into this room counts, and
            // unsubscribing makes the event start once.
            if (MapSystem.Instance2.Maps.FindRoomAt(transform.position) == MapSystem.Instance2.Maps.CurrentRoomIndex)
            {
                GameController.Instance.MapEntered -= Plot;
                for (int i = 0; i < thieves.Count; i++)
                {
                    UnitController thief = thieves[i];
                    thief.GetComponent<ModelSpineCmp>().PlayAnimation("attack2", false, true).Then((_) =>
                    {
                        thief.gameObject.GetComponent<AiBrain>().enabled = true;
                        thief.Data.RemoveStatus(UnitState2.DamageImmue);
                    });
                }
                StartCoroutine(CoroutineFunc());
            }
        }
    }
}

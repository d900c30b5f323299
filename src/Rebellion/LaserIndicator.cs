/*
 * Draws a laser with a LineRenderer, either from a given list of points or by casting from this
 * object's position along its local right axis with a given charge. The timed variants start a
 * coroutine that redraws every frame until the countdown ends. It then clears the line, runs the
 * optional callback and resolves the returned promise. Show and Hide draw once or clear at once.
 */
namespace Rebellion
{
    using UnityEngine;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Promises;

    [RequireComponent(typeof(LineRenderer))]
    public class LaserIndicator : MonoBehaviour
    {
        public LayerMask InvincibleLayer;

        [SerializeField]
        private LayerMask _damageLayer = 0;

        private LaserPathCaster _castLaser = null;
        private LineRenderer _lineRenderer = null;
        #region play and hide by burn charge
        private void Awake()
        {
            // InvincibleLayer becomes the caster's obstacle mask and _damageLayer its monster
            // mask. Hits on the damage layer reflect the beam, and any other hit stops it.
            _castLaser = new LaserPathCaster(InvincibleLayer, _damageLayer);
            _lineRenderer = GetComponent<LineRenderer>();
        }

        /// <summary>
        /// 显示激光轨迹
        /// </summary>
        /// <returns>当显示结束时，返回Promise对象</returns>
        public IPromise2 ShowLaserPath(Vector2[] path,float hideCountDown , Action hideAction = null)
        {
            // The promise resolves only after the callback has run, and the line is cleared before
            // both, so continuations see it hidden.
            Promise promise = new Promise();
            StartCoroutine(ShowPath(path,hideCountDown, () =>
            {
                if (hideAction != null)
                {
                    hideAction();
                }
                promise.Resolve();
            }));
            return promise;
        }
        public IPromise2 ShowLaserPath(float charge,float hideCountDown, Action hideAction = null)
        {
            // Same flow as the point-list version, but the path is recast from the transform every
            // frame, so it follows the object as it moves or turns.
            Promise promise = new Promise();
            StartCoroutine(ShowPath(charge,hideCountDown, () =>
            {
                if (hideAction != null)
                {
                    hideAction();
                }
                promise.Resolve();
            }));
            return promise;
        }

        IEnumerator ShowPath(Vector2[] path, float hideCountDown ,Action hideAction)
        {
            float countDown = 0;

            // The countdown adds deltaTime each frame. With hideCountDown at 0 or less the loop is
            // skipped, so the line is cleared and the callback fires during StartCoroutine itself.
            while(countDown<hideCountDown)
            {
                countDown += Time.deltaTime;
                _lineRenderer.positionCount = path.Length;
                for (int i = 0; i < path.Length; i++)
                {
                    _lineRenderer.SetPosition(i, path[i]);
                }
                // Yielding 0 waits one frame, the same as yielding null.
                yield return 0;
            }

            _lineRenderer.positionCount = 0;
            hideAction();

        }

        IEnumerator ShowPath(float charge, float hideCountDown, Action hideAction)
        {
            float countDown = 0;

            while (countDown < hideCountDown)
            {
                countDown += Time.deltaTime;
                // PathPoints is the caster's own list, cleared and refilled by each cast, so it is
                // read straight after casting.
                _castLaser.CastPath(transform.position, transform.right, charge);
                var keys = _castLaser.PathPoints;
                _lineRenderer.positionCount = keys.Count;
                for (int i = 0; i < keys.Count; i++)
                {
                    _lineRenderer.SetPosition(i, keys[i]);
                }
                yield return 0;
            }

            _lineRenderer.positionCount = 0;
            hideAction();

        }
        #endregion

        #region Play By Charge
        /// <summary>
        /// 按充能值显示激光路径
        /// </summary>
        /// <param name="burnCharge">充能值</param>
        public void Show(float burnCharge)
        {
            // Draws one snapshot only; it must be called each frame for the line to track movement
            // or charge changes.
            _castLaser.CastPath(transform.position, transform.right, burnCharge);
            var keys = _castLaser.PathPoints;
            _lineRenderer.positionCount = keys.Count;
            for (int i = 0; i < keys.Count; i++)
            {
                _lineRenderer.SetPosition(i, keys[i]);
            }
        }

        /// <summary>
        /// 隐藏激光
        /// </summary>
        public void Hide()
        {
            _lineRenderer.positionCount = 0;
        }

        /// <summary>
        /// 设置激光宽度
        /// </summary>
        /// <param name="wStart">开始宽度</param>
        /// <param name="wEnd">结束宽度</param>
        public void SetWidth(float wStart,float wEnd)
        {
            _lineRenderer.startWidth = wStart;
            _lineRenderer.endWidth = wEnd;
        }
        #endregion
    }

}

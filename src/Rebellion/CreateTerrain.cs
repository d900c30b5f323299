/*
 * Draws short-lived terrain strips. Each Draw call hands a start and end point to one shared
 * PathMeshBuilder. It parents the returned object under a single DrawParent and schedules it for
 * destruction four seconds later. Live strips are kept in a list so Clear can remove them early.
 * Units entering any strip's trigger are reported by the builder and forwarded through
 * TriggerEnterEvent. Start must run before Draw or Clear, because it creates the builder, the list
 * and the parent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Rebellion
{
    public class CreateTerrain : MonoBehaviour
    {
        public                   float     width = 1f;       // create terrain 厚度
        [SerializeField] private Material  bm;
        [SerializeField] private Material  tm;
        private                  List<Vector3> _points = new List<Vector3>();
        public                   System.Action<UnitController> TriggerEnterEvent;  
        private                  PathMeshBuilder  _builder;
        /// <summary>
        /// Holds every strip not yet destroyed; both the delayed coroutine and Clear remove entries
        /// from it.
        /// </summary>
        private                  List<GameObject> _terrains;

        private GameObject _drawParent;

        private void Start()
        {
            // cache 
            if (_builder == null)
            {
                _builder = new PathMeshBuilder();
            }
            if (_terrains == null)
            {
                _terrains = new List<GameObject>();
            }

            _drawParent = new GameObject("DrawParent");
            _drawParent.transform.position = Vector3.zero;
            // 需添加sorting group到sprite对象，预制体放在drawparent会渲染在地图下方
            SortingGroup sortingGroup = _drawParent.AddComponent<SortingGroup>();
            sortingGroup.sortingOrder = -1;

            // One subscription covers all strips, because every strip's colliders report back
            // through this same builder.
            _builder.AuraEntered += OnAuraEntered;
        }

        public void Clear()
        {
            if (_terrains.Count > 0)
            {
                for (int i = 0; i < _terrains.Count; i++)
                {
                    Destroy(_terrains[i]);
                }
                _terrains.Clear();
            }
        }
        
        public void Draw(Vector3 start, Vector3 end)
        {
            // The list is emptied at the end of Draw, so Configure always reads this call's pair
            // at indexes 0 and 1.
            _points.Add(start);
            _points.Add(end);
            // deside parameter
            _builder.Configure(_points, tm, bm, 0.5f, 1f);

            GameObject terrain = _builder.BuildMesh(Vector3.zero, 0f);
            terrain.transform.SetParent(_drawParent.transform);

            // maintain 生成地形表
            _terrains.Add(terrain);
            StartCoroutine(DestroyAfterDelay(terrain));
            
            // 后置
            _points.Clear();
        }
        
        IEnumerator DestroyAfterDelay(GameObject target)
        {
            yield return new WaitForSeconds(4f);   // 4s
            _terrains.Remove(target);
            Destroy(target);
        }
            
        // 检测地形
        private void OnAuraEntered(UnitController unit)
        {
            TriggerEnterEvent?.Invoke(unit);
        }
    }
}

/*
 * Turns a configured start and end point into a GameObject holding a flat quad mesh and a matching
 * 2D trigger box. Configure must be called first, since BuildMesh reads the points, body material
 * and width it stores. BuildMesh offsets both points perpendicular to the segment to get the two
 * edges. It builds one mesh child and one collider child per segment and returns the root. Each
 * collider's detector is wired back to this builder, so AuraEntered fires for units entering any
 * strip built by this instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rebellion
{
    public class PathMeshBuilder
    { 
        private float _width = 1f;               // 前置宽度

        private List<Vector3>      _vertices; 
        private List<int>          _triangles;     // triangles三角形
        private List<Vector2>      _uvs;           // uv坐标
        private List<Vector3>      _curvePoints;   // 曲线坐标
        
        private List<Vector3>      _rightPoints;   // 右边坐标
        private List<Vector3>      _leftPoints;    // 左边坐标

        // ========================================

        public Vector3  StartPoint;
        public Vector3  EndPoint;
        public Vector3  BuildPosition;
        
        // ========================================

        private Material _material;
        private float    _tension;          // tension:  拉伸值，范围0f~1f
        
        // ========================================
        
        public Action<UnitController> AuraEntered;
        
        /// <summary>
        /// Reads only the first two points, so a list with fewer than two throws; the width
        /// replaces whatever value was stored before.
        /// </summary>
        public void Configure(List<Vector3> points, Material topMaterial, Material bodyMaterial, float tension, float width = 1f)
        {
            StartPoint = points[0];
            EndPoint   = points[1];
            _material  = bodyMaterial;
            _tension   = tension;
            _width     = width;
        }

        public GameObject BuildMesh(Vector3 position, float angle)
        {
            _curvePoints = new List<Vector3>();
            _rightPoints = new List<Vector3>();
            _leftPoints  = new List<Vector3>();

            // 前置：根据参数建立所需对象【曲线对象  渲染对象  collider】
            GameObject root = new GameObject("BK");
            root.transform.position = position;
            BuildPosition = position;
            
            // 前置：初始化顶点、三角形、uv表
            _vertices  = new List<Vector3>();
            _triangles = new List<int>();
            _uvs       = new List<Vector2>();

            // 前置：path的半宽
            float halfWidth = _width / 2f;

            // 前置：计算路径两侧坐标
            _curvePoints.Add(StartPoint);
            // Casting to Vector2 drops z, so the strip lies in the XY plane; if both points
            // coincide, Normalize leaves a zero vector and both edges collapse onto the points.
            Vector2 direction = (EndPoint - StartPoint);
            direction.Normalize();
            Vector2 rightNormal = new Vector2(-direction.y, direction.x);
            Vector2 leftNormal  = new Vector2(direction.y, -direction.x);
            
            // Example: start (0,0), end (2,0) and width 1 give direction (1,0), right normal (0,1)
            // and half width 0.5. That makes startRight (0,0.5) and startLeft (0,-0.5), and later
            // endRight (2,0.5) and endLeft (2,-0.5).
            Vector2 startRight = (Vector2)StartPoint + rightNormal.normalized * halfWidth;
            Vector2 startLeft  = (Vector2)StartPoint + leftNormal.normalized * halfWidth;
            
            _rightPoints.Add(startRight);
            _leftPoints.Add(startLeft);

            Vector2 endRight = (Vector2)EndPoint + rightNormal.normalized * halfWidth;
            Vector2 endLeft  = (Vector2)EndPoint + leftNormal.normalized * halfWidth;
                        
            _rightPoints.Add(endRight);
            _leftPoints.Add(endLeft);
            _curvePoints.Add(EndPoint);
            
            // 建立陆地
            for (int i = 0; i < _rightPoints.Count - 1; i++)
            {
                _vertices.Add(_rightPoints[i]);      
                _vertices.Add(_leftPoints[i]);      
                _vertices.Add(_rightPoints[i + 1]);    
                _vertices.Add(_leftPoints[i + 1]);   

                // Indices refer to the four vertices just added: 0 start-right, 1 start-left, 2
                // end-right, 3 end-left. They form triangles (0,3,1) and (3,0,2), which together
                // cover the quad.
                _triangles.Add(0);      
                _triangles.Add(2 + 1);  
                _triangles.Add(1);      
                _triangles.Add(2 + 1); 
                _triangles.Add(0);    
                _triangles.Add(2);      // 第三个顶点vertex

                // U runs along the path (0 at start, 1 at end) and v runs across it, matching the
                // vertex order above.
                _uvs.Add(new Vector2(0, 0));  
                _uvs.Add(new Vector2(0, 1));  
                _uvs.Add(new Vector2(1, 0));   
                _uvs.Add(new Vector2(1, 1));  
                
                // 组装：【渲染对象】
                Mesh mesh = new Mesh();
                mesh.vertices  = _vertices.ToArray();
                mesh.uv        = _uvs.ToArray();
                mesh.triangles = _triangles.ToArray();   // 创形

                GameObject meshObject = new GameObject("meshobject")
                {
                    transform     = { parent = root.transform },
                    layer = GameLayers.ObjectLayer,   
                };
                meshObject.transform.localPosition = Vector3.zero;
                
                // 进入逻辑：赋值 Trigger 能力 事件
                CreateAuraCollider(_curvePoints[i], _curvePoints[i + 1], root.transform);

                MeshRenderer meshRenderer = meshObject.AddComponent<MeshRenderer>();
                MeshFilter meshFilter = meshObject.AddComponent<MeshFilter>();
                
                meshRenderer.material = _material;
                meshFilter.mesh       = mesh;
                
                // Clearing is needed because the triangle indices are fixed at 0 to 3 and assume
                // each mesh starts from an empty vertex list.
                _vertices.Clear();
                _triangles.Clear();
                _uvs.Clear();
            }

            return root;
        }
        
        public float GetHorizontalSpan()
        {
            // 计算左右两点的x差的绝对值，视为长度
            return Mathf.Abs(EndPoint.x - StartPoint.x);
        }

        // 碰撞体赋值 Trigger 能力
        private void CreateAuraCollider(Vector3 from, Vector3 to, Transform parent)
        {
            GameObject colliderObject = new GameObject("Collider")
            {
                tag = "Aura",
                transform = { parent = parent },
            };

            // For the example segment (0,0) to (2,0): length 2, centre (1,0) and angle 0, so the
            // box is 2 long by the strip width and matches the quad.
            float length  = Vector3.Distance(from, to);
            float centerX = (to.x + from.x) / 2;
            float centerY = (from.y + to.y) / 2;

            Vector3 delta = to - from;
            float   angle = Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg;

            // The centre is set as a local position under the root, the same space as the mesh
            // vertices, while the rotation is set in world space.
            colliderObject.transform.localPosition = new Vector3(centerX, centerY, 0f);
            colliderObject.transform.rotation = Quaternion.Euler(0, 0, angle);
            
            float thickness = _width;
            
            // Trigger物理体积部分，用于检测 Trigger
            BoxCollider2D box = colliderObject.AddComponent<BoxCollider2D>();
            box.offset = new Vector2(0f, 0f);
            box.size = new Vector2(length, thickness);
            box.isTrigger = true;

            EnterTriggerDetector detector = colliderObject.AddComponent<EnterTriggerDetector>();
            detector.TriggerEnterEvent += OnAuraEntered;

            colliderObject.layer = GameLayers.ObjectLayer;
        }

        // 进入Trigger
        private void OnAuraEntered(UnitController unit)
        {
            AuraEntered?.Invoke(unit);   
        }
    }
}

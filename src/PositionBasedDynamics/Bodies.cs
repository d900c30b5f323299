// Stand-in for the PositionBasedDynamics library (particle bodies); kept in src because it builds on the first commit's Common.Mathematics Vector3d.
using System.Collections.Generic;
using Common.Mathematics.LinearAlgebra;
using UnityEngine;

namespace PositionBasedDynamics.Bodies
{
    /// <summary>
    /// Particles that the solver moves together. A particle attached to a transform follows it (at
    /// the given offset in the transform's space) instead of moving freely.
    /// </summary>
    public abstract class Body
    {
        private struct Attachment
        {
            public Transform Target;
            public int Particle;
            public Vector3d Offset;
        }

        private readonly List<Attachment> attachments = new List<Attachment>();

        public Vector3d[] Positions;
        internal Vector3d[] Predicted;
        internal Vector3d[] Velocities;
        public double ParticleRadius;

        public int NumParticles
        {
            get { return Positions.Length; }
        }

        protected Body(Vector3d[] positions, double particleRadius)
        {
            Positions = positions;
            Predicted = (Vector3d[])positions.Clone();
            Velocities = new Vector3d[positions.Length];
            ParticleRadius = particleRadius;
        }

        public void AttachToTransform(Transform target, int particle, Vector3d offset)
        {
            attachments.Add(new Attachment { Target = target, Particle = particle, Offset = offset });
            Pin();
        }

        /// <summary>Frees the particle (every particle of target when particle is -1).</summary>
        public void DetachFromTransform(Transform target, int particle)
        {
            attachments.RemoveAll(a => a.Target == target && (particle < 0 || a.Particle == particle));
        }

        internal bool IsAttached(int particle)
        {
            for (int i = 0; i < attachments.Count; i++)
                if (attachments[i].Particle == particle && attachments[i].Target != null)
                    return true;
            return false;
        }

        /// <summary>Puts attached particles where their transforms are; destroyed transforms let go.</summary>
        internal void Pin()
        {
            attachments.RemoveAll(a => a.Target == null);
            foreach (Attachment a in attachments)
            {
                Vector3 world = a.Target.TransformPoint(new Vector3((float)a.Offset.x, (float)a.Offset.y, (float)a.Offset.z));
                var p = new Vector3d(world.x, world.y, world.z);
                Positions[a.Particle] = p;
                Predicted[a.Particle] = p;
                Velocities[a.Particle] = new Vector3d(0);
            }
        }

        /// <summary>Moves the predicted positions so the body keeps its shape.</summary>
        internal abstract void ConstrainPositions();
    }

    /// <summary>Particles filling a box that keep their places relative to one another.</summary>
    public class RigidBody : Body
    {
        private readonly Vector3d[] restOffsets;

        internal RigidBody(Vector3d[] positions, double particleRadius) : base(positions, particleRadius)
        {
            Vector3d centre = Centre(positions);
            restOffsets = new Vector3d[positions.Length];
            for (int i = 0; i < positions.Length; i++)
                restOffsets[i] = positions[i] - centre;
        }

        /// <summary>Keeps the particle at offset from the transform.</summary>
        public void ConstraintPosition(Transform target, int particle, Vector3d offset)
        {
            AttachToTransform(target, particle, offset);
        }

        internal override void ConstrainPositions()
        {
            Vector3d centre = Centre(Predicted);
            for (int i = 0; i < Predicted.Length; i++)
                if (!IsAttached(i))
                    Predicted[i] = centre + restOffsets[i];
        }

        private static Vector3d Centre(Vector3d[] points)
        {
            var sum = new Vector3d(0);
            foreach (Vector3d p in points)
                sum = sum + p;
            return sum / points.Length;
        }
    }

    /// <summary>RigidBody with the member names some callers use.</summary>
    public class WorldRigidBody : RigidBody
    {
        internal WorldRigidBody(Vector3d[] positions, double particleRadius) : base(positions, particleRadius)
        {
        }

        public int ParticleCount
        {
            get { return NumParticles; }
        }

        public void AttachParticle(Transform target, int particle, Vector3d offset)
        {
            ConstraintPosition(target, particle, offset);
        }

        public void DetachParticle(Transform target, int particle)
        {
            DetachFromTransform(target, particle);
        }
    }

    /// <summary>A chain of particles a fixed distance apart.</summary>
    internal sealed class ChainBody : Body
    {
        private readonly double spacing;

        public ChainBody(Vector3d[] positions, double particleRadius, double spacing) : base(positions, particleRadius)
        {
            this.spacing = spacing;
        }

        internal override void ConstrainPositions()
        {
            for (int i = 0; i + 1 < Predicted.Length; i++)
            {
                bool fixedA = IsAttached(i), fixedB = IsAttached(i + 1);
                if (fixedA && fixedB)
                    continue;
                Vector3d delta = Predicted[i + 1] - Predicted[i];
                double length = delta.Magnitude;
                if (length < 1e-9)
                    continue;
                Vector3d correction = delta * ((length - spacing) / length);
                if (fixedA)
                    Predicted[i + 1] = Predicted[i + 1] - correction;
                else if (fixedB)
                    Predicted[i] = Predicted[i] + correction;
                else
                {
                    Predicted[i] = Predicted[i] + correction * 0.5;
                    Predicted[i + 1] = Predicted[i + 1] - correction * 0.5;
                }
            }
        }
    }

    /// <summary>
    /// A rope of particles, laid along the GameObject's right direction from its position, that the
    /// world's solver moves; its ends can be tied to transforms.
    /// </summary>
    public class RopeBody : MonoBehaviour
    {
        public float Length = 1f;
        public float Spacing = 0.25f;
        public float ParticleRadius = 0.1f;

        private Solver3dWorld world;

        public Body Body { get; private set; }

        public int ParticleCount
        {
            get { return Body == null ? 0 : Body.NumParticles; }
        }

        /// <summary>Builds the particles for the current Length and hands the rope to the solver above it.</summary>
        public void Init()
        {
            Clear();
            int count = Mathf.Max(2, Mathf.CeilToInt(Length / Spacing) + 1);
            double spacing = Length / (count - 1);
            var positions = new Vector3d[count];
            Vector3 start = transform.position, dir = transform.right;
            for (int i = 0; i < count; i++)
            {
                Vector3 p = start + dir * (float)(spacing * i);
                positions[i] = new Vector3d(p.x, p.y, p.z);
            }
            Body = new ChainBody(positions, ParticleRadius, spacing);
            world = GetComponentInParent<Solver3dWorld>() ?? Object.FindObjectOfType<Solver3dWorld>();
            if (world != null)
                world.AddBody(Body);
        }

        /// <summary>Lays the rope straight again from the GameObject along its right direction.</summary>
        public void Twining()
        {
            if (Body == null)
                return;
            double spacing = Body.NumParticles > 1 ? Length / (Body.NumParticles - 1) : 0;
            Vector3 start = transform.position, dir = transform.right;
            for (int i = 0; i < Body.NumParticles; i++)
            {
                Vector3 p = start + dir * (float)(spacing * i);
                Body.Positions[i] = new Vector3d(p.x, p.y, p.z);
                Body.Predicted[i] = Body.Positions[i];
                Body.Velocities[i] = new Vector3d(0);
            }
        }

        /// <summary>Sizes the LineRenderer, if any, to the particles.</summary>
        public void InitRender()
        {
            var line = GetComponent<LineRenderer>();
            if (line != null && Body != null)
                line.positionCount = Body.NumParticles;
            LateUpdate();
        }

        public void MarkAsTransform(Transform target, int index)
        {
            if (Body != null)
                Body.AttachToTransform(target, index, new Vector3d(0));
        }

        public void RemoveTransformMark(Transform target, int index = -1)
        {
            if (Body != null)
                Body.DetachFromTransform(target, index);
        }

        public Vector3d ParticlePosition(int index)
        {
            return Body.Positions[index];
        }

        /// <summary>Takes the rope out of the solver.</summary>
        public void Clear()
        {
            if (Body == null)
                return;
            if (world != null)
                world.RemoveBody(Body);
            world = null;
            Body = null;
        }

        private void LateUpdate()
        {
            var line = GetComponent<LineRenderer>();
            if (line == null || Body == null)
                return;
            for (int i = 0; i < Body.NumParticles && i < line.positionCount; i++)
            {
                Vector3d p = Body.Positions[i];
                line.SetPosition(i, new Vector3((float)p.x, (float)p.y, (float)p.z));
            }
        }

        private void OnDestroy()
        {
            Clear();
        }
    }
}

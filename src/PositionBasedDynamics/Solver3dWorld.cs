// Stand-in for the PositionBasedDynamics library (solver world and particle colliders); kept in src because it builds on the first commit's Common.Mathematics Vector3d.
using System.Collections.Generic;
using Common.Mathematics.LinearAlgebra;
using PositionBasedDynamics.Bodies;
using PositionBasedDynamics.Collisions;
using UnityEngine;

namespace PositionBasedDynamics.Collisions
{
    public delegate void ParticleCollisionHandler(Body body0, int particle0, Body body1, int particle1);

    /// <summary>Tells its listeners when a particle of another body touches one of its body's particles.</summary>
    public class ParticleCollider
    {
        public event ParticleCollisionHandler Collided;

        internal void RaiseCollided(Body body0, int particle0, Body body1, int particle1)
        {
            if (Collided != null)
                Collided(body0, particle0, body1, particle1);
        }
    }

    /// <summary>A body whose particles push other bodies' particles away.</summary>
    public class CollisionBody : ParticleCollider
    {
        public Body Body { get; private set; }

        /// <summary>When false the body only reports touches and pushes nothing.</summary>
        public bool Solid { get; private set; }

        internal CollisionBody(Body body, bool solid)
        {
            Body = body;
            Solid = solid;
        }
    }

    /// <summary>CollisionBody under the name some callers use.</summary>
    public class WorldCollisionBody : CollisionBody
    {
        internal WorldCollisionBody(Body body, bool solid) : base(body, solid)
        {
        }
    }
}

namespace PositionBasedDynamics
{
    /// <summary>
    /// Moves its bodies each fixed step: particles keep their speed (with damping and Gravity),
    /// attached particles follow their transforms, body constraints are solved Iterations times, and
    /// particles of other bodies that come within reach of a collision body are pushed out and reported.
    /// </summary>
    public class Solver3dWorld : MonoBehaviour
    {
        public int Iterations = 4;
        public double Damping = 0.98;
        public Vector3d Gravity;

        private readonly List<Body> bodies = new List<Body>();
        private readonly List<CollisionBody> collisionBodies = new List<CollisionBody>();

        /// <summary>A rigid body of particles radius apart filling bounds (one particle at least).</summary>
        public WorldRigidBody CreateRidgidBody(Bounds bounds, float radius, double mass, double stiffness)
        {
            double diameter = radius * 2.0;
            int nx = Mathf.Max(1, (int)(bounds.size.x / diameter));
            int ny = Mathf.Max(1, (int)(bounds.size.y / diameter));
            int nz = Mathf.Max(1, (int)(bounds.size.z / diameter));
            var positions = new Vector3d[nx * ny * nz];
            int n = 0;
            for (int z = 0; z < nz; z++)
                for (int y = 0; y < ny; y++)
                    for (int x = 0; x < nx; x++)
                    {
                        positions[n++] = new Vector3d(
                            bounds.min.x + (x + 0.5) * bounds.size.x / nx,
                            bounds.min.y + (y + 0.5) * bounds.size.y / ny,
                            bounds.min.z + (z + 0.5) * bounds.size.z / nz);
                    }
            var body = new WorldRigidBody(positions, radius);
            AddBody(body);
            return body;
        }

        public WorldCollisionBody AddCollisionBody(Body body, bool solid)
        {
            var collisionBody = new WorldCollisionBody(body, solid);
            collisionBodies.Add(collisionBody);
            return collisionBody;
        }

        internal void AddBody(Body body)
        {
            if (!bodies.Contains(body))
                bodies.Add(body);
        }

        internal void RemoveBody(Body body)
        {
            bodies.Remove(body);
            collisionBodies.RemoveAll(c => c.Body == body);
        }

        private void FixedUpdate()
        {
            Step(Time.fixedDeltaTime);
        }

        /// <summary>Advances every body by dt seconds.</summary>
        public void Step(double dt)
        {
            if (dt <= 0)
                return;
            foreach (Body body in bodies)
            {
                body.Pin();
                for (int i = 0; i < body.NumParticles; i++)
                {
                    if (body.IsAttached(i))
                        continue;
                    body.Velocities[i] = (body.Velocities[i] + Gravity * dt) * Damping;
                    body.Predicted[i] = body.Positions[i] + body.Velocities[i] * dt;
                }
            }
            for (int iteration = 0; iteration < Iterations; iteration++)
                foreach (Body body in bodies)
                    body.ConstrainPositions();
            SolveCollisions();
            foreach (Body body in bodies)
            {
                for (int i = 0; i < body.NumParticles; i++)
                {
                    if (body.IsAttached(i))
                        continue;
                    body.Velocities[i] = (body.Predicted[i] - body.Positions[i]) / dt;
                    body.Positions[i] = body.Predicted[i];
                }
            }
        }

        private void SolveCollisions()
        {
            foreach (CollisionBody collider in collisionBodies.ToArray())
            {
                Body own = collider.Body;
                foreach (Body other in bodies.ToArray())
                {
                    if (other == own)
                        continue;
                    double reach = own.ParticleRadius + other.ParticleRadius;
                    for (int i = 0; i < own.NumParticles; i++)
                    {
                        for (int j = 0; j < other.NumParticles; j++)
                        {
                            Vector3d delta = other.Predicted[j] - own.Predicted[i];
                            double distance = delta.Magnitude;
                            if (distance >= reach)
                                continue;
                            if (collider.Solid && distance > 1e-9 && !other.IsAttached(j))
                                other.Predicted[j] = own.Predicted[i] + delta * (reach / distance);
                            collider.RaiseCollided(own, i, other, j);
                        }
                    }
                }
            }
        }
    }
}

// Stand-in for the DreamscapeEngine's 2D physics (the maker's own engine, not in this repository):
// the simulator, rigid bodies, the factories and the collision group names.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Physics.Collisions;
using DreamscapeEngine.Physics.Dynamics;

namespace DreamscapeEngine.Physics
{
    /// <summary>Puts resting bodies to sleep when enabled. This simulator never idles a body, so
    /// the flag only records the module's choice.</summary>
    public class InactivityController { public bool Enabled = true; }

    /// <summary>
    /// Steps bodies under gravity, forces and drag, finds touching geometries, calls their
    /// OnCollision handlers and resolves the contacts with impulses (restitution and friction).
    /// Bodies and geometries are added separately; a geometry collides at its body's pose.
    /// </summary>
    public class PhysicsSimulator
    {
        const float MaxStep = 1f / 60f;       // longer frames are split, so fast shells do not tunnel
        const int Iterations = 10;            // impulse passes per step
        const float Slop = 0.5f;              // allowed overlap, keeps resting contacts steady
        const float Correction = 0.4f;        // share of the remaining overlap pushed out per step
        const float BounceThreshold = 30f;    // slower approaches do not bounce

        public Vector2 Gravity;
        public InactivityController InactivityController { get; } = new InactivityController();
        readonly List<Body> bodies = new List<Body>();
        readonly List<Geom> geoms = new List<Geom>();

        public PhysicsSimulator(Vector2 gravity) { Gravity = gravity; }

        public void Add(Body body) { if (!bodies.Contains(body)) bodies.Add(body); }
        public void Remove(Body body) { bodies.Remove(body); }
        public void Add(Geom geom) { if (geom.Simulator != this) { geom.Simulator = this; geoms.Add(geom); } }
        public void Remove(Geom geom) { if (geoms.Remove(geom)) geom.Simulator = null; }

        /// <summary>The first enabled geometry (sensors included) that contains the point, or null.</summary>
        public Geom Collide(Vector2 point)
        {
            foreach (Geom g in geoms)
                if (g.CollisionEnabled && g.Collide(point)) return g;
            return null;
        }

        public void Update(float elapsed)
        {
            if (elapsed <= 0f) return;
            int steps = Math.Max(1, (int)Math.Ceiling(elapsed / MaxStep - 0.01f));
            for (int i = 0; i < steps; i++) Step(elapsed / steps);
            foreach (Body b in bodies) { b.Force = Vector2.Zero; b.Torque = 0f; }
        }

        void Step(float dt)
        {
            Body[] bs = bodies.ToArray();
            foreach (Body b in bs)
            {
                if (b.IsStatic) continue;
                Vector2 force = b.Force - b.LinearDragCoefficient * b.linearVelocity;
                b.linearVelocity += force * (dt / b.Mass) + (b.IgnoreGravity ? Vector2.Zero : Gravity * dt);
                b.AngularVelocity += (b.Torque - b.RotationalDragCoefficient * b.AngularVelocity) * (dt / b.MomentOfInertia);
            }

            // Narrow phase for every pair whose boxes meet; handlers may cancel the response.
            Geom[] gs = geoms.ToArray();
            foreach (Geom g in gs) g.Refresh();
            List<Arbiter> arbiters = new List<Arbiter>();
            for (int i = 0; i < gs.Length; i++)
                for (int j = i + 1; j < gs.Length; j++)
                {
                    Geom a = gs[i], b = gs[j];
                    if (a.Simulator != this || b.Simulator != this || a.Body == b.Body) continue;
                    if (!a.CollisionEnabled || !b.CollisionEnabled || (a.Body.IsStatic && b.Body.IsStatic)) continue;
                    if (a.CollisionGroup != 0 && a.CollisionGroup == b.CollisionGroup) continue;
                    if (!a.Bounds.Intersects(b.Bounds)) continue;
                    ContactList contacts = Narrowphase.Collide(a, b);
                    if (contacts.Count == 0) continue;
                    bool respond = a.CollisionResponseEnabled && b.CollisionResponseEnabled && !a.IsSensor && !b.IsSensor;
                    if (a.OnCollision != null) respond &= a.OnCollision(a, b, contacts);
                    if (b.OnCollision != null) respond &= b.OnCollision(a, b, contacts);
                    if (respond && a.Simulator == this && b.Simulator == this) arbiters.Add(new Arbiter(a, b, contacts));
                }

            foreach (Arbiter arb in arbiters) arb.Prepare(BounceThreshold);
            for (int k = 0; k < Iterations; k++)
                foreach (Arbiter arb in arbiters) arb.Solve();

            foreach (Body b in bs)
            {
                if (b.IsStatic) continue;
                b.Position += b.linearVelocity * dt;
                b.Rotation += b.AngularVelocity * dt;
            }
            foreach (Arbiter arb in arbiters) arb.PushApart(Slop, Correction);
        }

        /// <summary>The impulse solver for one touching pair.</summary>
        class Arbiter
        {
            readonly Body A, B;
            readonly Vector2 n, t;
            readonly float friction, restitution, iMA, iMB, iIA, iIB, depth;
            readonly Point[] points;
            class Point { public Vector2 rA, rB; public float massN, massT, pn, pt, bounce; }

            public Arbiter(Geom a, Geom b, ContactList contacts)
            {
                A = a.Body; B = b.Body;
                n = contacts[0].Normal; t = new Vector2(-n.Y, n.X);
                friction = (float)Math.Sqrt(a.FrictionCoefficient * b.FrictionCoefficient);
                restitution = Math.Max(a.RestitutionCoefficient, b.RestitutionCoefficient);
                iMA = A.IsStatic ? 0f : 1f / A.Mass; iMB = B.IsStatic ? 0f : 1f / B.Mass;
                iIA = A.IsStatic || !A.EnableCollisionRotation ? 0f : 1f / A.MomentOfInertia;
                iIB = B.IsStatic || !B.EnableCollisionRotation ? 0f : 1f / B.MomentOfInertia;
                points = new Point[contacts.Count];
                for (int i = 0; i < contacts.Count; i++)
                {
                    points[i] = new Point { rA = contacts[i].Position - A.Position, rB = contacts[i].Position - B.Position };
                    depth = Math.Max(depth, -contacts[i].Separation);
                }
            }

            static float Cross(Vector2 a, Vector2 b) => a.X * b.Y - a.Y * b.X;
            static Vector2 Cross(float w, Vector2 r) => new Vector2(-w * r.Y, w * r.X);
            Vector2 Relative(Point p) => B.linearVelocity + Cross(B.AngularVelocity, p.rB) - A.linearVelocity - Cross(A.AngularVelocity, p.rA);

            public void Prepare(float bounceThreshold)
            {
                foreach (Point p in points)
                {
                    float an = Cross(p.rA, n), bn = Cross(p.rB, n), at = Cross(p.rA, t), bt = Cross(p.rB, t);
                    p.massN = 1f / (iMA + iMB + iIA * an * an + iIB * bn * bn);
                    p.massT = 1f / (iMA + iMB + iIA * at * at + iIB * bt * bt);
                    float vn = Vector2.Dot(Relative(p), n);
                    p.bounce = vn < -bounceThreshold ? -restitution * vn : 0f;
                }
            }

            void Apply(Point p, Vector2 impulse)
            {
                A.linearVelocity -= impulse * iMA; A.AngularVelocity -= iIA * Cross(p.rA, impulse);
                B.linearVelocity += impulse * iMB; B.AngularVelocity += iIB * Cross(p.rB, impulse);
            }

            public void Solve()
            {
                foreach (Point p in points)
                {
                    float old = p.pn;
                    p.pn = Math.Max(old + p.massN * (p.bounce - Vector2.Dot(Relative(p), n)), 0f);
                    Apply(p, n * (p.pn - old));

                    float limit = friction * p.pn;
                    old = p.pt;
                    p.pt = MathHelper.Clamp(old - p.massT * Vector2.Dot(Relative(p), t), -limit, limit);
                    Apply(p, t * (p.pt - old));
                }
            }

            public void PushApart(float slop, float share)
            {
                float push = Math.Max(depth - slop, 0f) * share / (iMA + iMB);
                A.Position -= n * (push * iMA);
                B.Position += n * (push * iMB);
            }
        }
    }
}

namespace DreamscapeEngine.Physics.Dynamics
{
    /// <summary>A rigid body. Forces and torque gather until the simulator's next Update.</summary>
    public class Body
    {
        public Vector2 Position;
        public float Rotation;
        public Vector2 linearVelocity;
        public Vector2 LinearVelocity { get => linearVelocity; set => linearVelocity = value; }
        public float AngularVelocity;
        public Vector2 Force;
        public float Torque;
        public float Mass, MomentOfInertia;
        public bool IsStatic, IgnoreGravity;
        /// <summary>Lets the inactivity controller idle the body; this simulator never does.</summary>
        public bool IsAutoIdle;
        /// <summary>When false, contacts push the body but never turn it.</summary>
        public bool EnableCollisionRotation = true;
        public float LinearDragCoefficient = 0.001f, RotationalDragCoefficient = 0.001f;
        public Entity SourceEntity;

        public Body(float mass, float momentOfInertia) { Mass = mass; MomentOfInertia = momentOfInertia; }

        public void ApplyForce(Vector2 force) { Force += force; }
        public void ApplyTorque(float torque) { Torque += torque; }
        public void ClearTorque() { Torque = 0f; }
    }
}

namespace DreamscapeEngine.Physics.Factories
{
    /// <summary>Collision groups: geometries sharing a non-zero group never collide. The files
    /// spell the projectiles' group three ways; all are the same value.</summary>
    public enum CollisionGroups { SmallGeom = 1, Projectiles = 5 }
    public enum CollisionGroup { Entities = 5 }
    public enum EntityCollisionGroup { Projectile = 5 }

    /// <summary>Makes bodies whose moment of inertia fits their shape, about the body position.</summary>
    public class BodyFactory
    {
        public static BodyFactory Instance { get; } = new BodyFactory();

        public Body CreateRectangleBody(float width, float height, float mass) =>
            new Body(mass, mass * (width * width + height * height) / 12f);

        public Body CreateCircleBody(float radius, float mass) => new Body(mass, mass * radius * radius / 2f);

        public Body CreatePolygonBody(Vertices vertices, float mass)
        {
            float area = 0f, inertia = 0f;
            for (int i = 0; i < vertices.Count; i++)
            {
                Vector2 a = vertices[i], b = vertices[(i + 1) % vertices.Count];
                float cross = Math.Abs(a.X * b.Y - a.Y * b.X);
                area += cross;
                inertia += cross * (a.LengthSquared() + Vector2.Dot(a, b) + b.LengthSquared());
            }
            return new Body(mass, area > 0f ? mass * inertia / (6f * area) : mass);
        }
    }

    /// <summary>Makes geometries on a body. Circles collide as true circles (the edge count only
    /// described their outline); the grid size of the callers is not needed by the exact tests.</summary>
    public class GeomFactory
    {
        public static GeomFactory Instance { get; } = new GeomFactory();

        public Geom CreateRectangleGeom(Body body, float width, float height, float gridCellSize = 0f) =>
            new Geom(body, 0f, new Vertices(new[] { new Vector2(-width / 2, -height / 2), new Vector2(width / 2, -height / 2),
                                                     new Vector2(width / 2, height / 2), new Vector2(-width / 2, height / 2) }));

        public Geom CreateCircleGeom(Body body, float radius, int numberOfEdges, float gridCellSize = 0f) => new Geom(body, radius, null);

        public Geom CreatePolygonGeom(Body body, Vertices vertices, float gridCellSize) => new Geom(body, 0f, vertices);
    }
}

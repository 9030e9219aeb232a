// Stand-in for the DreamscapeEngine's 2D physics (the maker's own engine, not in this repository):
// geometries, contacts and the exact circle/polygon collision tests.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using DreamscapeEngine.Physics.Dynamics;

namespace DreamscapeEngine.Physics.Collisions
{
    /// <summary>Called while two geometries touch; returning false cancels the response.</summary>
    public delegate bool CollisionHandler(Geom geometry1, Geom geometry2, ContactList contactList);

    public class Vertices : List<Vector2>
    {
        public Vertices() { }
        public Vertices(IEnumerable<Vector2> vertices) : base(vertices) { }

        /// <summary>Inserts points along every edge, the closing one too, so none is longer than maxEdgeLength.</summary>
        public void SubDivideEdges(float maxEdgeLength)
        {
            List<Vector2> result = new List<Vector2>();
            for (int i = 0; i < Count; i++)
            {
                Vector2 a = this[i], b = this[(i + 1) % Count];
                int parts = (int)Math.Ceiling(Vector2.Distance(a, b) / maxEdgeLength);
                for (int k = 0; k < parts; k++) result.Add(Vector2.Lerp(a, b, k / (float)parts));
            }
            Clear();
            AddRange(result);
        }
    }

    public struct AABB
    {
        public Vector2 Min, Max;
        public float Width => Max.X - Min.X;
        public float Height => Max.Y - Min.Y;
        internal bool Intersects(AABB o) => Min.X <= o.Max.X && o.Min.X <= Max.X && Min.Y <= o.Max.Y && o.Min.Y <= Max.Y;
    }

    /// <summary>A touching point: Normal points from the first geometry to the second, Separation
    /// is negative by the overlap.</summary>
    public struct Contact
    {
        public Vector2 Position, Normal;
        public float Separation;
    }

    public class ContactList : List<Contact> { }

    /// <summary>A circle (Radius > 0) or a convex polygon whose vertices are in body space.</summary>
    public class Geom
    {
        public readonly Body Body;
        public bool CollisionEnabled = true, CollisionResponseEnabled = true, IsSensor;
        public int CollisionGroup;
        public float FrictionCoefficient = 0.2f, RestitutionCoefficient;
        public CollisionHandler OnCollision;

        internal readonly float Radius;
        internal readonly Vector2[] Local;
        internal Vector2[] World;
        internal Vector2 Center;
        internal AABB Bounds;
        internal PhysicsSimulator Simulator;

        internal Geom(Body body, float radius, Vertices vertices)
        {
            Body = body; Radius = radius;
            if (vertices == null) return;
            // Points in line with their neighbours add nothing to the exact tests and are dropped.
            List<Vector2> corners = new List<Vector2>();
            for (int i = 0; i < vertices.Count; i++)
            {
                Vector2 prev = vertices[(i + vertices.Count - 1) % vertices.Count], next = vertices[(i + 1) % vertices.Count];
                if (Math.Abs(Cross(vertices[i] - prev, next - vertices[i])) > 1e-3f) corners.Add(vertices[i]);
            }
            Local = corners.ToArray();
            float area = 0f;
            for (int i = 0; i < Local.Length; i++) area += Cross(Local[i], Local[(i + 1) % Local.Length]);
            if (area < 0f) Array.Reverse(Local);   // keep one winding so edge normals point outwards
            World = new Vector2[Local.Length];
        }

        /// <summary>World bounds at the body's current pose.</summary>
        public AABB AABB { get { Refresh(); return Bounds; } }

        public bool Collide(Vector2 point)
        {
            Refresh();
            if (Local == null) return Vector2.DistanceSquared(point, Center) <= Radius * Radius;
            for (int i = 0; i < World.Length; i++)
                if (Vector2.Dot(Normal(i), point - World[i]) > 0f) return false;
            return true;
        }

        internal void Refresh()
        {
            Center = Body.Position;
            if (Local == null)
            {
                Bounds.Min = Center - new Vector2(Radius); Bounds.Max = Center + new Vector2(Radius);
                return;
            }
            Matrix m = Matrix.CreateRotationZ(Body.Rotation);
            Bounds.Min = new Vector2(float.MaxValue); Bounds.Max = new Vector2(float.MinValue);
            for (int i = 0; i < Local.Length; i++)
            {
                World[i] = Vector2.Transform(Local[i], m) + Center;
                Bounds.Min = Vector2.Min(Bounds.Min, World[i]); Bounds.Max = Vector2.Max(Bounds.Max, World[i]);
            }
        }

        internal Vector2 Normal(int i)
        {
            Vector2 e = World[(i + 1) % World.Length] - World[i];
            Vector2 n = new Vector2(e.Y, -e.X);
            return n == Vector2.Zero ? n : Vector2.Normalize(n);
        }

        internal static float Cross(Vector2 a, Vector2 b) => a.X * b.Y - a.Y * b.X;
    }

    /// <summary>Exact tests between refreshed geometries; normals point from a to b.</summary>
    static class Narrowphase
    {
        public static ContactList Collide(Geom a, Geom b)
        {
            ContactList list = new ContactList();
            if (a.Local == null && b.Local == null) CircleCircle(a, b, list);
            else if (a.Local == null) { PolygonCircle(b, a, list); Flip(list); }
            else if (b.Local == null) PolygonCircle(a, b, list);
            else PolygonPolygon(a, b, list);
            return list;
        }

        static void Flip(ContactList list)
        {
            for (int i = 0; i < list.Count; i++) { Contact c = list[i]; c.Normal = -c.Normal; list[i] = c; }
        }

        static void Add(ContactList list, Vector2 position, Vector2 normal, float separation) =>
            list.Add(new Contact { Position = position, Normal = normal, Separation = separation });

        static void CircleCircle(Geom a, Geom b, ContactList list)
        {
            Vector2 d = b.Center - a.Center;
            float dist = d.Length(), sep = dist - a.Radius - b.Radius;
            if (sep > 0f) return;
            Vector2 n = dist > 1e-4f ? d / dist : Vector2.UnitY;
            Add(list, a.Center + n * (a.Radius + sep / 2f), n, sep);
        }

        // Normal from the polygon p to the circle c.
        static void PolygonCircle(Geom p, Geom c, ContactList list)
        {
            Vector2[] v = p.World;
            int face = 0; float best = float.MinValue;
            for (int i = 0; i < v.Length; i++)
            {
                float s = Vector2.Dot(p.Normal(i), c.Center - v[i]);
                if (s > c.Radius) return;
                if (s > best) { best = s; face = i; }
            }
            Vector2 v1 = v[face], v2 = v[(face + 1) % v.Length], n = p.Normal(face);
            if (best > 0f)
            {
                // Outside the polygon: past either end of the face the nearest feature is a corner.
                float u1 = Vector2.Dot(c.Center - v1, v2 - v1), u2 = Vector2.Dot(c.Center - v2, v1 - v2);
                if (u1 <= 0f || u2 <= 0f)
                {
                    Vector2 corner = u1 <= 0f ? v1 : v2, d = c.Center - corner;
                    float dist = d.Length();
                    if (dist > c.Radius) return;
                    if (dist > 1e-4f) n = d / dist;
                    Add(list, corner, n, dist - c.Radius);
                    return;
                }
            }
            Add(list, c.Center - n * c.Radius, n, best - c.Radius);
        }

        // Separating axes over both polygons' edges, then the incident edge is clipped to the
        // reference edge, giving one or two contact points.
        static void PolygonPolygon(Geom a, Geom b, ContactList list)
        {
            float sepA = MaxSeparation(a, b, out int faceA);
            if (sepA > 0f) return;
            float sepB = MaxSeparation(b, a, out int faceB);
            if (sepB > 0f) return;

            bool flip = sepB > sepA + 0.1f;
            Geom reference = flip ? b : a, incident = flip ? a : b;
            int face = flip ? faceB : faceA;
            Vector2 n = reference.Normal(face);
            Vector2 v1 = reference.World[face], v2 = reference.World[(face + 1) % reference.World.Length];

            int inc = 0; float least = float.MaxValue;
            for (int i = 0; i < incident.World.Length; i++)
            {
                float d = Vector2.Dot(incident.Normal(i), n);
                if (d < least) { least = d; inc = i; }
            }
            Vector2 p1 = incident.World[inc], p2 = incident.World[(inc + 1) % incident.World.Length];

            Vector2 t = v2 - v1;
            if (t != Vector2.Zero) t.Normalize();
            if (!Clip(ref p1, ref p2, -t, -Vector2.Dot(t, v1)) || !Clip(ref p1, ref p2, t, Vector2.Dot(t, v2))) return;

            Vector2 normal = flip ? -n : n;
            foreach (Vector2 p in new[] { p1, p2 })
            {
                float sep = Vector2.Dot(n, p - v1);
                if (sep <= 0f) Add(list, p - n * (sep / 2f), normal, sep);
            }
        }

        static float MaxSeparation(Geom a, Geom b, out int face)
        {
            face = 0; float best = float.MinValue;
            for (int i = 0; i < a.World.Length; i++)
            {
                Vector2 n = a.Normal(i);
                float least = float.MaxValue;
                foreach (Vector2 v in b.World) least = Math.Min(least, Vector2.Dot(n, v - a.World[i]));
                if (least > best) { best = least; face = i; }
            }
            return best;
        }

        // Keeps the part of segment p1-p2 where Dot(n, p) <= offset.
        static bool Clip(ref Vector2 p1, ref Vector2 p2, Vector2 n, float offset)
        {
            float d1 = Vector2.Dot(n, p1) - offset, d2 = Vector2.Dot(n, p2) - offset;
            if (d1 > 0f && d2 > 0f) return false;
            Vector2 cut = p1 + (p2 - p1) * (d1 / (d1 - d2));
            if (d1 > 0f) p1 = cut; else if (d2 > 0f) p2 = cut;
            return true;
        }
    }
}

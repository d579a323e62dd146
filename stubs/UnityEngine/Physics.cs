// A plain stand-in for the Unity engine's 2D physics: point bodies pushed by forces, axis-aligned
// boxes that trigger or stop them, and rays that meet the solid boxes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }
    }

    public class Collider2D : Component
    {
        public bool isTrigger;
    }

    // An axis-aligned box of size about its GameObject's position.
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);

        internal bool Contains(Vector2 p, float margin)
        {
            Vector2 c = transform.position;
            // The box ignores the object's rotation, which in Unity turns a BoxCollider2D with it.
            return Math.Abs(p.x - c.x) < size.x / 2 + margin && Math.Abs(p.y - c.y) < size.y / 2 + margin;
        }

        // The point moved to the nearest face, and that face's outward normal.
        internal Vector2 PushOut(ref Vector2 p)
        {
            Vector2 c = transform.position;
            float[] depth = { p.x - (c.x - size.x / 2), c.x + size.x / 2 - p.x, p.y - (c.y - size.y / 2), c.y + size.y / 2 - p.y };
            Vector2[] normal = { new Vector2(-1, 0), new Vector2(1, 0), new Vector2(0, -1), new Vector2(0, 1) };
            int i = Array.IndexOf(depth, depth.Min());
            p += normal[i] * depth[i];
            return normal[i];
        }
    }

    public struct ContactPoint2D
    {
        public Vector2 normal;
    }

    public class Collision2D
    {
        public ContactPoint2D[] contacts;
        public Vector2 relativeVelocity;
    }

    // A point body. Its inertia, which a point lacks, is taken as its mass at unit radius.
    public class Rigidbody2D : Component
    {
        public float mass = 1;
        public Vector2 velocity;
        public float angularVelocity;
        public float drag;
        public float angularDrag;
        Vector2 force;
        float torque;
        List<BoxCollider2D> inside = new List<BoxCollider2D>();
        List<BoxCollider2D> touching = new List<BoxCollider2D>();

        public void AddForce(Vector2 f)
        {
            force += f;
        }

        public void AddTorque(float t)
        {
            torque += t;
        }

        internal void Step(float dt, List<BoxCollider2D> boxes)
        {
            velocity += force * (dt / mass);
            angularVelocity += (float)(torque * dt / mass * 180 / Math.PI);
            velocity *= 1 / (1 + dt * drag);
            angularVelocity /= 1 + dt * angularDrag;
            force = new Vector2();
            torque = 0;
            Vector2 p = (Vector2)transform.position + velocity * dt;
            transform.rotation.angle += angularVelocity * dt;

            foreach (BoxCollider2D wall in boxes.Where(b => !b.isTrigger && b.Contains(p, 0)))
            {
                Vector2 normal = wall.PushOut(ref p);
                float into = Vector3.Dot(velocity, normal);
                Collision2D hit = new Collision2D { contacts = new[] { new ContactPoint2D { normal = normal } }, relativeVelocity = velocity * -1 };
                if (into < 0)
                {
                    velocity -= normal * into;
                }
                if (!touching.Contains(wall))
                {
                    // Only OnCollisionEnter2D is sent. Unity also sends OnCollisionStay2D and
                    // OnCollisionExit2D, which this stub never does.
                    gameObject.Send("OnCollisionEnter2D", hit);
                }
            }
            transform.position = new Vector3(p.x, p.y, transform.position.z);
            touching = boxes.Where(b => !b.isTrigger && b.Contains(p, 0.01f)).ToList();

            List<BoxCollider2D> now = boxes.Where(b => b.isTrigger && b.Contains(p, 0)).ToList();
            foreach (BoxCollider2D box in now.Except(inside))
            {
                gameObject.Send("OnTriggerEnter2D", box);
            }
            foreach (BoxCollider2D box in inside.Except(now))
            {
                gameObject.Send("OnTriggerExit2D", box);
            }
            inside = now;
        }
    }

    public static class Physics2D
    {
        internal static void Step()
        {
            List<BoxCollider2D> boxes = Engine.FindAll<BoxCollider2D>().ToList();
            foreach (Rigidbody2D body in Engine.FindAll<Rigidbody2D>().ToList())
            {
                body.Step(Time.fixedDeltaTime, boxes);
            }
        }

        // True when the segment meets a solid box on a layer in the mask.
        public static bool Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            Vector2 d = direction.normalized * distance;
            foreach (BoxCollider2D box in Engine.FindAll<BoxCollider2D>())
            {
                // Triggers never stop a ray here; in Unity they do by default, since
                // Physics2D.queriesHitTriggers starts true.
                if (box.isTrigger || (layerMask & (1 << box.gameObject.layer)) == 0)
                {
                    continue;
                }
                Vector2 c = box.transform.position;
                float[] o = { origin.x, origin.y }, dir = { d.x, d.y }, min = { c.x - box.size.x / 2, c.y - box.size.y / 2 }, max = { c.x + box.size.x / 2, c.y + box.size.y / 2 };
                float enter = 0, leave = 1;
                for (int i = 0; i < 2; i++)
                {
                    if (Math.Abs(dir[i]) < 1e-6f)
                    {
                        if (o[i] < min[i] || o[i] > max[i])
                        {
                            enter = 2;
                        }
                        continue;
                    }
                    float t1 = (min[i] - o[i]) / dir[i], t2 = (max[i] - o[i]) / dir[i];
                    enter = Math.Max(enter, Math.Min(t1, t2));
                    leave = Math.Min(leave, Math.Max(t1, t2));
                }
                if (enter <= leave)
                {
                    return true;
                }
            }
            return false;
        }
    }
}

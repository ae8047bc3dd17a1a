// Stand-in for the Unity engine (UnityEngine), written from the calls in src/; not Unity's code.
// Physics on axis-aligned boxes: colliders, the character controller, rigidbodies, triggers and rays.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool isTrigger;
		internal virtual Vector3 Size { get { return Vector3.one; } }
		internal virtual Vector3 Center { get { return Vector3.zero; } }

		/// <summary>
		/// The box stays axis-aligned, and only the centre offset turns with the object; Unity's
		/// box colliders rotate with their object.
		/// </summary>
		internal void Box(Vector3 at, out Vector3 min, out Vector3 max)
		{
			// A character controller stays upright whatever its rotation.
			Vector3 c = at + (this is CharacterController ? Quaternion.identity : transform.rotation) * Vector3.Scale(transform.lossyScale, Center);
			Vector3 s = Vector3.Scale(transform.lossyScale, Size) * 0.5f;
			s = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
			min = c - s;
			max = c + s;
		}

		internal bool Dynamic
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
					if (t.GetComponent<Rigidbody>() != null)
						return true;
				return this is CharacterController;
			}
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
		internal override Vector3 Size { get { return size; } }
		internal override Vector3 Center { get { return center; } }
	}

	public class CharacterController : Collider
	{
		public Vector3 center;
		public float radius = 0.5f, height = 2;
		/// <summary>
		/// A box of the capsule's width and height stands in for Unity's capsule.
		/// </summary>
		internal override Vector3 Size { get { return new Vector3(radius * 2, height, radius * 2); } }
		internal override Vector3 Center { get { return center; } }

		/// <summary>
		/// Returns nothing and climbs no steps or slopes; Unity's Move returns CollisionFlags and
		/// uses the step offset and slope limit.
		/// </summary>
		public void Move(Vector3 motion) { Physics.Sweep(this, motion); }
	}

	public enum ForceMode { Impulse }

	public class Rigidbody : Component
	{
		public bool isKinematic, useGravity = true;
		public Vector3 velocity;

		public void AddForce(Vector3 force, ForceMode mode)
		{
			// The force is added straight to velocity, as an Impulse would be for a mass of 1;
			// Unity divides it by the body's mass.
			velocity += force;
		}
	}

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);
		static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

		static Collider[] All() { return Object.FindObjectsOfType<Collider>(); }

		static bool Overlap(Vector3 amin, Vector3 amax, Vector3 bmin, Vector3 bmax)
		{
			const float e = 1e-3f;
			return amin.x < bmax.x - e && bmin.x < amax.x - e && amin.y < bmax.y - e && bmin.y < amax.y - e && amin.z < bmax.z - e && bmin.z < amax.z - e;
		}

		/// <summary>Moves a collider's object axis by axis, stopping at solid colliders it did not
		/// already overlap (its own hierarchy aside); returns whether it was stopped.</summary>
		internal static bool Sweep(Collider me, Vector3 motion)
		{
			Transform t = me.transform;
			Vector3 pos = t.position, min, max, omin, omax;
			me.Box(pos, out min, out max);
			var solids = All().Where(c => !c.isTrigger && c.transform.root != t.root).Where(c =>
			{
				c.Box(c.transform.position, out omin, out omax);
				return !Overlap(min, max, omin, omax);
			}).ToList();
			bool stopped = false;
			for (int axis = 0; axis < 3; axis++)
			{
				Vector3 next = pos;
				next[axis] += motion[axis];
				me.Box(next, out min, out max);
				foreach (Collider c in solids)
				{
					c.Box(c.transform.position, out omin, out omax);
					if (Overlap(min, max, omin, omax))
					{
						next[axis] = motion[axis] > 0 ? next[axis] - (max[axis] - omin[axis]) : next[axis] + (omax[axis] - min[axis]);
						me.Box(next, out min, out max);
						stopped = true;
					}
				}
				pos = next;
			}
			t.position = pos;
			return stopped;
		}

		/// <summary>Moves the rigidbodies and sends OnTriggerEnter to both objects of each new overlap.</summary>
		internal static void Step()
		{
			foreach (Rigidbody r in Object.FindObjectsOfType<Rigidbody>().Where(r => !r.isKinematic))
			{
				if (r.useGravity)
					r.velocity += gravity * Time.deltaTime;
				Collider c = r.GetComponent<Collider>();
				if (c == null)
					r.transform.position += r.velocity * Time.deltaTime;
				else if (Sweep(c, r.velocity * Time.deltaTime))
					r.velocity = Vector3.zero;
			}
			Collider[] all = All();
			var now = new HashSet<(Collider, Collider)>();
			Vector3 amin, amax, bmin, bmax;
			for (int i = 0; i < all.Length; i++)
				for (int j = i + 1; j < all.Length; j++)
				{
					Collider a = all[i], b = all[j];
					if (!(a.isTrigger || b.isTrigger) || !(a.Dynamic || b.Dynamic))
						continue;
					a.Box(a.transform.position, out amin, out amax);
					b.Box(b.transform.position, out bmin, out bmax);
					if (Overlap(amin, amax, bmin, bmax))
						now.Add((a, b));
				}
			// Only OnTriggerEnter is sent here; Unity also sends OnTriggerStay and OnTriggerExit.
			foreach (var p in now.Where(p => !touching.Contains(p)).ToList())
			{
				p.Item1.gameObject.SendMessage("OnTriggerEnter", p.Item2);
				p.Item2.gameObject.SendMessage("OnTriggerEnter", p.Item1);
			}
			touching = now;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance)
		{
			return Raycast(new Ray(origin, direction), out hit, maxDistance, ~4);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask)
		{
			return Raycast(new Ray(origin, direction), out hit, maxDistance, layerMask);
		}

		/// <summary>Hits the nearest solid collider on the mask's layers (triggers are not hit, and
		/// neither is a collider that holds the origin).</summary>
		public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
		{
			hit = new RaycastHit { distance = float.MaxValue };
			foreach (Collider c in All())
			{
				if (c.isTrigger || (layerMask & (1 << c.gameObject.layer)) == 0)
					continue;
				Vector3 min, max;
				c.Box(c.transform.position, out min, out max);
				float near = 0, far = maxDistance;
				bool inside = true;
				for (int a = 0; a < 3 && near <= far; a++)
				{
					float o = ray.origin[a], d = ray.direction[a];
					inside &= o >= min[a] && o <= max[a];
					if (Math.Abs(d) < 1e-7f)
					{
						if (o < min[a] || o > max[a])
							far = -1;
						continue;
					}
					float t1 = (min[a] - o) / d, t2 = (max[a] - o) / d;
					near = Math.Max(near, Math.Min(t1, t2));
					far = Math.Min(far, Math.Max(t1, t2));
				}
				if (!inside && near <= far && near < hit.distance)
					hit = new RaycastHit { distance = near, point = ray.origin + ray.direction * near, collider = c };
			}
			return hit.collider != null;
		}
	}
}

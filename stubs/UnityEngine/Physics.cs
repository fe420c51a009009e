// A stand-in for Unity's engine: box colliders, raycasts, the camera and the components that only hold what is set.
using System;

namespace UnityEngine
{
	public struct LayerMask
	{
		// The project's layer names; the host sets its own.
		public static readonly string[] layerNames = new string[32];
		static LayerMask() { layerNames[0] = "Default"; layerNames[2] = "Ignore Raycast"; }
		int mask;
		public static int NameToLayer(string layerName) => Array.IndexOf(layerNames, layerName);
		public static implicit operator LayerMask(int mask) => new LayerMask { mask = mask };
		public static implicit operator int(LayerMask layerMask) => layerMask.mask;
	}

	public struct Ray
	{
		public Vector3 origin, direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public BoxCollider collider;
	}

	public static class Physics
	{
		// Nearest hit on a box collider of an active object in layerMask.
		public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask) {
			hit = default;
			foreach (GameObject o in Engine.objects)
				if (o.activeInHierarchy && (layerMask & 1 << o.layer) != 0 && o.GetComponent<BoxCollider>() is BoxCollider box
					&& box.Intersect(ray, out float distance) && distance <= maxDistance) {
					maxDistance = distance;
					hit = new RaycastHit { point = ray.origin + ray.direction * distance, collider = box };
				}
			return hit.collider != null;
		}

		// Every layer but Ignore Raycast, as Unity's default mask.
		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hit) =>
			Raycast(new Ray(start, end - start), out hit, Vector3.Distance(start, end), ~(1 << 2));
	}

	public class BoxCollider : Component
	{
		public Vector3 center;
		public Vector3 size = new Vector3(1, 1, 1);

		// Slab test in the box's own frame; a ray starting inside does not hit.
		internal bool Intersect(Ray ray, out float distance) {
			Quaternion toLocal = Quaternion.Inverse(transform.rotation);
			Vector3 o = toLocal * (ray.origin - transform.position) - center;
			Vector3 d = toLocal * ray.direction;
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			for (int i = 0; i < 3; i++) {
				float half = size[i] / 2;
				if (Math.Abs(d[i]) < 1e-7f) {
					if (Math.Abs(o[i]) > half)
						near = float.PositiveInfinity;
				} else {
					float a = (-half - o[i]) / d[i], b = (half - o[i]) / d[i];
					near = Math.Max(near, Math.Min(a, b));
					far = Math.Min(far, Math.Max(a, b));
				}
			}
			distance = near;
			return near >= 0 && near <= far;
		}
	}

	public class Camera : Component
	{
		public float fieldOfView = 60;
		public float nearClipPlane = 0.3f;

		// The active camera tagged MainCamera.
		public static Camera main => Engine.objects.Find(o => o.tag == "MainCamera" && o.activeInHierarchy)?.GetComponent<Camera>();

		public Ray ScreenPointToRay(Vector3 position) {
			float h = MathF.Tan(fieldOfView * MathF.PI / 360);
			Vector3 local = new Vector3((position.x / Screen.width * 2 - 1) * h * Screen.width / Screen.height, (position.y / Screen.height * 2 - 1) * h, 1);
			// Starts on the near clip plane.
			return new Ray(transform.position + transform.rotation * local * nearClipPlane, transform.rotation * local);
		}
	}

	public class LineRenderer : Component
	{
		Vector3[] positions = new Vector3[0];
		public Color startColor, endColor;
		public float startWidth, endWidth;
		public int positionCount => positions.Length;
		public void SetVertexCount(int count) => Array.Resize(ref positions, count);
		public void SetPosition(int index, Vector3 position) => positions[index] = position;
		public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
		public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying;
		public void Play() => isPlaying = true;
		// No particles are simulated, so there are none to clear.
		public void Clear() { }
	}

	public class Material
	{
		public Color color = Color.white;
	}

	public class MeshRenderer : Component
	{
		public Material material = new Material();
	}

	public class AudioSource : Component
	{
		public float volume = 1;
	}
}

// Stand-in for the Unity engine (UnityEngine, UnityEngine.Networking): textures, sprites, materials, renderers, audio,
// cameras, canvases and colliders as plain data with the plain geometry the deck editor's raycasts use, and
// UnityWebRequest reading local files.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class Texture : Object
	{
		public int width { get; internal set; }
		public int height { get; internal set; }
	}

	public class Texture2D : Texture
	{
		internal byte[] data;
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public static class ImageConversion
	{
		/// <summary>
		/// Unity decodes PNG or JPG data into pixels and returns false for data it cannot decode.
		/// This stub only keeps the bytes and returns true for any non-empty array. It sets the
		/// size from a PNG header alone, reading big-endian width from bytes 16–19 and height from
		/// 20–23; other data leaves the size unchanged.
		/// </summary>
		public static bool LoadImage(this Texture2D tex, byte[] data)
		{
			if (data == null || data.Length == 0) return false;
			tex.data = data;
			if (data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P')
			{
				tex.width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
				tex.height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
			}
			return true;
		}
	}

	public sealed class Sprite : Object { }

	public class Material : Object
	{
		internal Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		internal Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>(), scales = new Dictionary<string, Vector2>();
		public Color color = Color.white;
		public Material() { }
		public Material(Material source)
		{
			objName = source.name; color = source.color; textures = new Dictionary<string, Texture>(source.textures);
			offsets = new Dictionary<string, Vector2>(source.offsets); scales = new Dictionary<string, Vector2>(source.scales);
		}
		public void SetTexture(string name, Texture value) => textures[name] = value;
		public void SetTextureOffset(string name, Vector2 value) => offsets[name] = value;
		public void SetTextureScale(string name, Vector2 value) => scales[name] = value;
	}

	public class Renderer : Component
	{
		Material mat;
		bool own;
		// As in Unity, a renderer works on its own copy of an assigned material.
		public Material material
		{
			get
			{
				if (mat == null) { mat = new Material { objName = name }; own = true; }
				if (!own)
				{
					mat = new Material(mat) { objName = mat.name + " (Instance)" };
					own = true;
				}
				return mat;
			}
			set { mat = value; own = false; }
		}
	}

	public class MeshRenderer : Renderer { }

	public sealed class AudioClip : Object
	{
		internal byte[] data;
		public bool UnloadAudioData() { data = null; return true; }
	}

	public enum AudioType { UNKNOWN = 0, WAV = 20, MPEG = 13, OGGVORBIS = 14 }

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		public float volume = 1;
		public bool isPlaying { get; private set; }
		// The audio device is not rebuilt: playing is recorded, and told in the log.
		public void Play() { isPlaying = clip != null; if (isPlaying) Debug.Log("audio " + gameObject.name + ": play " + clip.name); }
		public void Stop() { if (isPlaying) Debug.Log("audio " + gameObject.name + ": stop " + clip.name); isPlaying = false; }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
		{
			GameObject go = new GameObject("One shot audio");
			go.transform.position = position;
			AudioSource source = go.AddComponent<AudioSource>();
			source.clip = clip;
			source.Play();
			Object.Destroy(go);
		}
	}

	public sealed class Camera : Behaviour
	{
		public float fieldOfView = 60;
		// The scripts lay the table out on the x/z plane (Plane(Vector3.up, ...)), so the camera looks straight down:
		// screen x is world x, screen y is world z, and the ray starts at the camera's height (50 if it is not above 0).
		public Ray ScreenPointToRay(Vector3 pos)
		{
			float h = transform.position.y > 0 ? transform.position.y : 50f;
			return new Ray(new Vector3(pos.x, h, pos.y), new Vector3(0, -1, 0));
		}
	}

	public sealed class Canvas : Behaviour
	{
		/// <summary>
		/// Empty in this stub; in Unity this call forces a layout and canvas update of all
		/// canvases.
		/// </summary>
		public static void ForceUpdateCanvases() { }
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha = 1;
	}

	public abstract class Collider : Component
	{
		public bool enabled = true;
		public abstract bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance);
	}

	public sealed class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default;
			if (!enabled || !gameObject.activeInHierarchy) return false;
			Vector3 s = transform.lossyScale, c = transform.position + new Vector3(center.x * s.x, center.y * s.y, center.z * s.z);
			Vector3 half = new Vector3(Math.Abs(size.x * s.x) / 2, Math.Abs(size.y * s.y) / 2, Math.Abs(size.z * s.z) / 2);
			float tMin = 0, tMax = maxDistance;
			float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
			float[] lo = { c.x - half.x, c.y - half.y, c.z - half.z }, hi = { c.x + half.x, c.y + half.y, c.z + half.z };
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(d[i]) < 1e-9f) { if (o[i] < lo[i] || o[i] > hi[i]) return false; continue; }
				float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
				tMin = Math.Max(tMin, Math.Min(t1, t2));
				tMax = Math.Min(tMax, Math.Max(t1, t2));
				if (tMin > tMax) return false;
			}
			hitInfo = new RaycastHit { collider = this, distance = tMin, point = ray.GetPoint(tMin) };
			return true;
		}
	}
}

namespace UnityEngine.Networking
{
	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; internal set; }
	}

	public class UnityWebRequest : IDisposable
	{
		internal string path;
		internal byte[] data;
		public string error { get; private set; }
		public bool isNetworkError { get; private set; }
		public bool isHttpError => false;

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			string p = path.Replace('\\', '/');
			if (p.StartsWith("file://")) p = p.Substring(7);
			if (File.Exists(p)) data = File.ReadAllBytes(p);
			else { error = "Cannot connect to destination host"; isNetworkError = true; }
			path = p;
			return new UnityWebRequestAsyncOperation { webRequest = this };
		}

		public void Dispose() { data = null; }
	}

	public static class UnityWebRequestMultimedia
	{
		public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest { path = uri };
	}

	public static class DownloadHandlerAudioClip
	{
		public static AudioClip GetContent(UnityWebRequest www) =>
			www.data == null ? null : new AudioClip { objName = Path.GetFileNameWithoutExtension(www.path), data = www.data };
	}
}

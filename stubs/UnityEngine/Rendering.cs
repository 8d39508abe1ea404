// Stand-in for Unity's renderers, materials, shaders and audio. Nothing is drawn or heard: a
// material keeps its colour and render queue, and an AudioSource records the clips it played.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		public static Shader Find(string name)
		{
			return new Shader { name = name };
		}
	}

	public class Material : Object
	{
		public Color color = Color.white;
		public int renderQueue = -1;
		public Shader shader;

		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader.name;
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			color = source.color;
			renderQueue = source.renderQueue;
		}
	}

	/// <summary>
	/// materials, as in the engine, gives this renderer's own copies of its shared materials.
	/// </summary>
	public class Renderer : Component
	{
		public Material[] sharedMaterials = new Material[0];
		Material[] m_instances;

		public Material[] materials
		{
			get
			{
				if (m_instances == null)
					m_instances = System.Array.ConvertAll(sharedMaterials, m => new Material(m));
				return m_instances;
			}
		}

		public Material material
		{
			get { return materials[0]; }
		}
	}

	public class ParticleSystemRenderer : Renderer
	{
	}

	public class AudioClip : Object
	{
	}

	public class AudioSource : Behaviour
	{
		/// <summary>
		/// Every clip played, by any source, in order.
		/// </summary>
		public static readonly List<AudioClip> playedClips = new List<AudioClip>();

		public void PlayOneShot(AudioClip clip)
		{
			playedClips.Add(clip);
		}
	}
}

/*
 * Maps a size to a particle prefab. Init reads particle entries with size ranges from XML.
 * GetParticle returns the first entry whose range holds the size, loading its prefab on first use
 * and keeping it on that entry.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

public class EffectModel
{
	public string name;
	private List<ParticleModel> m_particleModels = new List<ParticleModel>();

	public UnityEngine.GameObject GetParticle(float size)
	{
		foreach(ParticleModel particleModel in m_particleModels)
		{
			// Ranges are half-open. With ranges 0–1 and 1–2, size 1 picks the second entry. A size
			// outside every range returns null.
			if(size >= particleModel.sizeMin && size < particleModel.sizeMax)
			{
				// If a load fails, the field stays null, so the load is attempted again on the
				// next call for that range.
				if(particleModel.particle == null)
				{
					particleModel.particle = Util.LoadResource<GameObject>(particleModel.particlePath, ".prefab");
					if (particleModel.particle == null)
					{
						DBG.Log("Failed to load particle prefab " + particleModel.particlePath + ".prefab", DBG.LogSeverity.ERROR);
					}
				}
				return particleModel.particle;
			}
		}
		return null;
	}

	public void Init(XmlNode config)
	{
		name = config.Attributes["name"].Value;

		foreach(XmlNode child in config.SelectNodes("particle"))
		{
			ParticleModel particleModel = new ParticleModel();
			particleModel.sizeMin = Util.XmlFloat(child, "sizeMin");
			particleModel.sizeMax = Util.XmlFloat(child, "sizeMax");
			particleModel.particlePath = Util.XmlString(child, "path");
			m_particleModels.Add(particleModel);
		}
	}
}

public class ParticleModel
{
	public float sizeMin;
	public float sizeMax;
	public string particlePath;
	public UnityEngine.GameObject particle;
}

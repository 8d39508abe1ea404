using System;
using UnityEngine;

/// <summary>
/// Sets the render queue for all the materials in particle system renderers on this game object and its descendents.
/// </summary>
public class SetParticleSystemRenderQueue : MonoBehaviour
{
    /// <summary>
    /// Unity treats -1 as "use the shader's own queue".
    /// </summary>
    [SerializeField, Range(-1, 5000)]
    private int renderQueue = 3000;

	// Use this for initialization
	void Start ()
	{
		// true includes inactive children; renderer.materials gives per-renderer material
		// instances.
		var renderers = GetComponentsInChildren<ParticleSystemRenderer>(true);
	    foreach (var renderer in renderers)
	    {
	        foreach (var material in renderer.materials)
	        {
	            material.renderQueue = renderQueue;
	        }
	    }
	}
}

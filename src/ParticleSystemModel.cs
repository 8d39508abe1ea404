using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// A helper Model for the ParticleSystemController.
/// This holds the ParticleSystem, the entity it is assigned to, and the effect that it does.
/// This is all for a specific entity that holds this particleSystem on it.
/// </summary>
public class ParticleSystemModel
{
    /// <summary>
    /// Entity that this system is set on
    /// </summary>
    public EntityController assignedEntity;

    /// <summary>
    /// Effect type of this particleSystem
    /// </summary>
    public TagEnum effect;

    /// <summary>
    /// Particle System for this entity and assigned to effect.
    /// </summary>
    public ParticleSystem sys;
    /// <summary>
    /// Copied from sys when the model is fetched. Later changes to sys are not reflected.
    /// </summary>
    public float duration;
    
    #region Pooling
    /// <summary>
    /// Static, so shared by every caller. It has no size limit, and a returned model keeps its old
    /// references until reused.
    /// </summary>
    private static Queue<ParticleSystemModel> m_pool = new Queue<ParticleSystemModel>();

    /// <summary>
    /// Returns a model from the pool
    /// </summary>
    public static ParticleSystemModel GetFromPool(ParticleSystem sys, TagEnum effectName, EntityController ec = null)
    {
        ParticleSystemModel m = null;

        if(m_pool.Count > 0)
        {
            m = m_pool.Dequeue();
        }
        else
        {
            m = new ParticleSystemModel();
        }

        // Every field is overwritten, so nothing carries over from earlier use. sys must be
        // non-null because its duration is read.
        m.sys = sys;
        m.assignedEntity = ec;
        m.duration = sys.duration;

        m.effect = effectName;

        return m;
    }

    /// <summary>
    /// Returns the model back to the pool
    /// </summary>
    public static void ReturnToPool(ParticleSystemModel model)
    {
        // Not checked for duplicates. A model returned twice would be handed to two callers.
        m_pool.Enqueue(model);
    }
    #endregion
}

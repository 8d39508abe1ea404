/*
 * Keeps a static pool of at most 100 health bars shared by all entities, plus a map from each
 * entity to the bar it is currently using. Once the pool is full, bars are reused in round-robin
 * order. FlushPool destroys every bar and resets both the pool and the map.
 */
using UnityEngine;
using System.Collections.Generic;

public class HealthBarMgr {
  private const int MaximumDisplayedHealthBars = 100;
  private const float DisplayTime = 3.75f;

  private static List<HealthBar> m_healthBars = new List<HealthBar>();
  private static int m_healthBarPtr = 0;

  public static Dictionary< EntityController, HealthBar > m_healthBarsInUse = new Dictionary<EntityController, HealthBar>();
  public HealthBarMgr()
  {

  }

  public static void FixedUpdate()
  {
    foreach ( var hb in m_healthBars )
    {
      hb.UpdateColor();
    }
  }

  public static void HideHealthBar(EntityController ec)
  {
    HealthBar hb = null;
    // Acts only while the map entry still points to a bar assigned to this entity; it then frees
    // the bar, drops the entry and detaches it.
    if (m_healthBarsInUse.TryGetValue( ec, out hb ) && hb.assignedEntity == ec)
    {
      hb.assignedEntity = null;
      m_healthBarsInUse.Remove( ec );
      hb.Disable();
      hb.gameObject.transform.parent = null;
    }
  }

  public static void ShowHealthBar(EntityController ec)
  {
    HealthBar hb = null;

    if ( !m_healthBarsInUse.TryGetValue( ec, out hb ) )
    {
      hb = GetOne();
      // A reused bar may still belong to another entity, so that entity's map entry is removed
      // first.
      if ( hb.assignedEntity != null )
      {
        m_healthBarsInUse.Remove( hb.assignedEntity );
      }

      m_healthBarsInUse[ ec ] = hb;
      hb.Attach(ec);
      hb.Enable();
    }

    if (ec.IsHuntable() )
    {
      hb.SetColor( Color.red );
    }

    var health = ec.GetHealth();
    var maxHealth = ec.GetMaxHealth();
    var percentFill = health / maxHealth;
    hb.SetPercentFill(percentFill);
  }

  /// <summary>
  /// Makes new bars until 100 exist, then cycles through them. Example: the 101st call returns
  /// index 0, and after index 99 is handed out the pointer wraps back to 0.
  /// </summary>
  public static HealthBar GetOne()
  {
    HealthBar hb = null;
    if ( m_healthBars.Count < MaximumDisplayedHealthBars )
    {
      hb = HealthBar.InstantiateHealthBar();
      hb.Enable();
      m_healthBars.Add( hb );
    }
    else
    {
      hb = m_healthBars[ m_healthBarPtr++ ];
      if(m_healthBarPtr == MaximumDisplayedHealthBars)
      {
        m_healthBarPtr = 0;
      }
    }
    return hb;
  }

  public static void FlushPool()
  {
    m_healthBarsInUse.Clear();

    foreach ( var hb in m_healthBars )
    {
      if ( null != hb && hb.gameObject )
      {
        UnityEngine.Object.Destroy( hb.gameObject );
      }
    }
    m_healthBars.Clear();
    m_healthBarPtr = 0;
  }
}

/*
 * Ties one entity's health bar to its lifecycle: the bar is hidden on reset, removal or death, and
 * on health changes it is shown or hidden.
 */
using UnityEngine;

public class HealthBarHelper
{
  private readonly EntityController ec;

  public HealthBarHelper( EntityController entityController )
  {
    ec = entityController;
  }

  public void Reset()
  {
    HealthBarMgr.HideHealthBar( ec );
  }

  public void OnRemoveFromSimulation()
  {
    HealthBarMgr.HideHealthBar( ec );
  }

  public void OnDeath()
  {
    HealthBarMgr.HideHealthBar( ec );
  }

  public void OnFixedUpdate()
  {

  }

  /// <summary>
  /// Hidden at full health unless the entity is huntable, and hidden at zero or below. Huntable
  /// entities show a bar even at full health.
  /// </summary>
  public void UpdateHealth()
  {
    var health = ec.GetHealth();
    var maxHealth = ec.GetMaxHealth();
    if ( health >= maxHealth && !ec.IsHuntable() )
    {
      HealthBarMgr.HideHealthBar(ec);
    }
    else if ( health <= 0 )
    {
      HealthBarMgr.HideHealthBar(ec);
    }
    else
    {
      HealthBarMgr.ShowHealthBar(ec);
    }
  }
}

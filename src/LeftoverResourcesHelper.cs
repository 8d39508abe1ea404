/*
 * Keeps a pile of one resource on an entity and lets the player harvest it. SetLeftoverResources
 * fills the pile, starts its lifetime clock and attaches a pick icon once. FixedUpdate shows the
 * icon only at the peaceful home, shaded by whether a harvest is possible, and removes the entity
 * once the lifetime has passed. DoHarvest moves what the player's store accepts, shows feedback,
 * and reports the amount to each wonder.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LeftoverResourcesHelper {
  private GuitarPickController m_guitarPick;
  
  private int m_resources;
  private TagEnum m_resourceKey;
  /// <summary>
  /// Lifetime in the units of Main.getTime(), counted from the latest SetLeftoverResources call.
  /// </summary>
  private static float LIFE_TIME = 300.0f;
  private double m_spawnTime;

  private EntityController ec;

  public LeftoverResourcesHelper(EntityController ec) {
    this.ec = ec;
  }

  public void FixedUpdate() {
    if (m_guitarPick != null) {
      if (Main.GetInstance().IsAtPeacefulHome()) {
        Util.EnableGameObject(m_guitarPick.gameObject);
        if (!CanHarvest()) {
          m_guitarPick.ShowDisabledBackground();
        } else {
          m_guitarPick.ShowEnabledBackground();
        }
      } else {
        Util.DisableGameObject(m_guitarPick.gameObject);
      }
    }

    // Expiry does not depend on the icon or on how much is left in the pile.
    if (m_spawnTime + LIFE_TIME < Main.getTime()) {
      this.ec.display.FadeOut(() => {
        Main.GetInstance().RemoveFromSimulation(this.ec);
      });
    }
  }

  public void SetLeftoverResources(int resources, TagEnum resourceKey) {
    m_resources = resources;
    m_resourceKey = resourceKey;
    m_spawnTime = Main.getTime();
    // Gold stays the icon for any key other than GOLD, FOOD or OIL.
    GuitarPick.Icon icon = GuitarPick.Icon.Gold;

    switch (resourceKey) {
    case TagEnum.GOLD:
      icon = GuitarPick.Icon.Gold;
      break;
    case TagEnum.FOOD:
      icon = GuitarPick.Icon.Food;
      break;
    case TagEnum.OIL:
      icon = GuitarPick.Icon.Oil;
      break;
    } 

    // The pick is attached only once, so a later call keeps the first icon even if the key
    // changes.
    if (m_guitarPick == null) {
      m_guitarPick = Util.AttachGuitarpickToGameObject(this.ec, icon);
    }
  }

  public bool CanHarvest() {
    // ShouldHarvestOnTap drops the storage-room check that this method makes.
    if (m_resources > 0 && ec.pm.CanHoldMoreResource(m_resourceKey)) {
      return true;
    }
    return false;
  }

  public bool ShouldHarvestOnTap() {
    if (m_resources > 0) {
      return true;
    }
    return false;
  }

  public void DoHarvest() {
    // What SimAdd accepted, e.g. 500 in the pile and room for 300 harvests 300 and leaves 200 in
    // the pile.
    int amountHarvested = m_resources - this.ec.pm.SimAdd(m_resourceKey, m_resources);

    string bubbleText = NumericFormatter.ToDelimitedString(amountHarvested) + UIMarkup.GetResourceTextIcon(m_resourceKey);

    if (amountHarvested != 0) {
      m_resources = m_resources - amountHarvested;
    }

    // Any key other than GOLD or OIL gets food particles.
    if (m_resourceKey == TagEnum.GOLD) {
      Util.fireGoldParticles(ec, amountHarvested);
    } else if (m_resourceKey == TagEnum.OIL) {
      Util.fireOilParticles(ec, amountHarvested);
    }  else {
      Util.fireFoodParticles(ec, amountHarvested);
    }

    ec.AddBubbleText(bubbleText);

    // wonder code to handle achievement counting for wonder of world
    IList<EntityController> wonders = Main.GetInstance().tagQuery.Get(TagEnum.wonder);
    foreach (EntityController wonder in wonders) {
      wonder.ProcessWonderPower(new WonderHelper.IncomingData(TagEnum.wonder_harvest, m_resourceKey, amountHarvested));
    }

    // A partial harvest leaves the entity in place with the rest of the pile.
    if (m_resources <= 0) {
      this.ec.display.FadeOut(() => {
        Main.GetInstance().RemoveFromSimulation(this.ec);
      });
    }
  }
}

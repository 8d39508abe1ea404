/*
 * Holds per-projectile animation settings read from the config's projectiles section and keeps a
 * pool of projectile game objects keyed by animation name. init fills the static config table.
 * Fire takes a pooled or newly built projectile, resets it and launches it toward a point or an
 * entity with that config. RepoolProjectile disables a finished object and returns it to the pool
 * under its game object name. Pool lists are created on first use, so no projectile object exists
 * before the first Fire.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using System;
using System.Globalization;

public class ProjectileAnimation
{
    public string name;
    public string imageId;
    // An optional smoke effect to play when the projectile is traveling
    public string smokeImageId;
    public string isoSrcLoc;
    public string isoDestLoc;
    public float delay;
    public bool pointsAtTarget = true;
    public bool heatSeeking = true;
    public float speed = 4.0f;
    public float archHeight = 100f;
    public Vector3 offset = Vector3.zero;

    /// <summary>
    /// Keyed by the name attribute; a later config with the same name replaces the earlier one.
    /// </summary>
    public static Dictionary<string, ProjectileAnimation> projectileConfigs = new Dictionary<string, ProjectileAnimation>();

    /// <summary>
    /// Inactive projectile objects per animation name; repooling relies on each object's name being
    /// its animation name, which GetFreeProjectile sets.
    /// </summary>
    public static Dictionary<string, List<GameObject>> m_projectilePool = new Dictionary<string, List<GameObject>>();

    public static void init()
    {
        projectileConfigs.Clear();
        foreach (XmlNode config in Main.xmlConfig.SelectNodes("config/projectiles/projectile"))
        {
            ProjectileAnimation anim = new ProjectileAnimation();
            anim.name = config.Attributes["name"].Value;
            anim.imageId = config.Attributes["imageId"].Value;
            // Invariant culture makes the decimal point parse the same on any system locale.
            anim.speed = float.Parse(config.Attributes["speed"].Value, CultureInfo.InvariantCulture);
            // heightOffset is added to the z component of the zero default, e.g. heightOffset 12
            // gives an offset of (0, 0, 12).
            anim.offset += new Vector3(0, 0, float.Parse(config.Attributes["heightOffset"].Value, CultureInfo.InvariantCulture));
            anim.archHeight = float.Parse(config.Attributes["archHeight"].Value, CultureInfo.InvariantCulture);
            anim.delay = float.Parse(config.Attributes["delay"].Value, CultureInfo.InvariantCulture);
            // Only the value 1 sets these flags; 0 or any other integer clears them.
            anim.pointsAtTarget = int.Parse(config.Attributes["pointsAtTarget"].Value) == 1;
            anim.heatSeeking = int.Parse(config.Attributes["heatSeeking"].Value) == 1;
            anim.smokeImageId = Util.XmlString(config, "smokeImageId");
            projectileConfigs[anim.name] = anim;
        }
    }

    public static void PreloadAnimation(string animationName)
    {
        ProjectileAnimation config = projectileConfigs[animationName];
        // Allocates a sprite pool of one for the image only; the projectile object pool is still
        // built on first Fire.
        GameObjectFactory.AllocateSpritePool(config.imageId, 1);
    }

    public static void Fire(string animationName, Vector3 isoSrcLoc, Vector3 isoDestLoc, Action OnComplete)
    {
        // This overload reads the config straight from the table, throwing KeyNotFoundException
        // for an unknown name, and ignores the config GetFreeProjectile returns.
        ProjectileAnimation config = projectileConfigs[animationName];
        ProjectileAnimation temp;
        Projectile instance = GetFreeProjectile(animationName, out temp);
        instance.Go(isoSrcLoc, isoDestLoc, config, delegate
        {
            OnComplete();
        });
    }

    public static void Fire(string animationName, Vector3 isoSrcLoc, EntityController target, Action OnComplete)
    {

        ProjectileAnimation config;
        Projectile instance = GetFreeProjectile(animationName, out config);

        // An unknown animation name makes the call a no-op after GetFreeProjectile logs it, and
        // OnComplete is never called.
        if (instance == null)
            return;

        instance.Go(isoSrcLoc, target, config, delegate
        {
            OnComplete();
        });
    }

    public static void HintOnUseSprite(string animationName)
    {
        if (!projectileConfigs.ContainsKey(animationName))
        {
            DBG.Log("Missing projectile of name: " + animationName, DBG.LogSeverity.ERROR, DBG.Category.System);
            return;
        }

        ProjectileAnimation config = projectileConfigs[animationName];
        GameObjectFactory.HintOnUseSprite(config.imageId);
    }

    public static void RepoolProjectile(GameObject gameObject)
    {
        // Disable and put it back
        gameObject.SetActive(false);
        // The object's name selects the pool list, so it must still equal its animation name.
        m_projectilePool[gameObject.name].Add(gameObject);
    }

    private static Projectile GetFreeProjectile(string animationName, out ProjectileAnimation config)
    {
        if (!projectileConfigs.ContainsKey(animationName))
        {
            DBG.Log("Missing projectile of name: " + animationName, DBG.LogSeverity.ERROR, DBG.Category.System);
            config = null;
            return null;
        }
        config = projectileConfigs[animationName];

        if (!m_projectilePool.ContainsKey(animationName))
        {
            m_projectilePool[animationName] = new List<GameObject>();
        }

        GameObject gameObject;
        Projectile projectile;
        // An empty pool builds a new container object with a Projectile component, a child image
        // sprite and, if configured, a child smoke sprite.
        if (m_projectilePool[animationName].Count == 0)
        {
            // Create a new one
            gameObject = new GameObject();
            gameObject.name = animationName;
            projectile = gameObject.GetComponent<Projectile>();
            if (projectile == null)
            {
                projectile = gameObject.AddComponent("Projectile") as Projectile;
            }

            GameObject image = GameObjectFactory.createSpriteByConfig(config.imageId);
            image.SetActive(true);
            image.transform.parent = gameObject.transform;
            projectile.image = image;

            // Add smoke
            if (!string.IsNullOrEmpty(config.smokeImageId))
            {
                var smoke = GameObjectFactory.createSpriteByConfig(config.smokeImageId);
                smoke.SetActive(true);
                smoke.transform.parent = gameObject.transform;
                projectile.smoke = smoke;
            }
        }
        else
        {
            // Pop it off the pool
            gameObject = m_projectilePool[animationName][0];
            m_projectilePool[animationName].RemoveAt(0);
        }

        // Both branches meet here so reused and new projectiles get the same Reset before launch.
        projectile = gameObject.GetComponent<Projectile>();
        projectile.Reset();
        return projectile;
    }
}

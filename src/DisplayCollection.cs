using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// A named collection of assets read from XML.
/// </summary>
[Serializable]
public class DisplayCollection
{
    #region members
    [SerializeField]
    private readonly List<AssetConfig> m_assets;
    #endregion

    /// <summary>
    /// Construct from xml node.
    /// </summary>
    /// <param name="xmlNode">
    /// Always parse the collection node.
    /// </param>
    public DisplayCollection(XmlNode xmlNode)
    {
        m_assets = new List<AssetConfig>();

        // Grab 'asset' child nodes.
        XmlNodeList assetConfigNodes = xmlNode.SelectNodes("asset");
        // With no asset children the collection stays empty, but the list is never null.
        if (assetConfigNodes.IsNullOrEmpty())
        {
            Debug.LogWarning("There are no assets in an XML node in displayCollectionHelper/collection");
            return;
        }

        // Walk each 'asset' child node.
        foreach (XmlNode assetConfigNode in assetConfigNodes)
        {
            // They must have attributes...
            if (assetConfigNode.Attributes.IsNullOrEmpty())
            {
                Debug.LogWarning("A asset XML node in displayCollectionHelper/collection has no attributes (e.g. name=\"Tileset01_Large_Grass01\"");
                continue;
            }

            // ...containing a "name" attribute.
            if (assetConfigNode.Attributes["name"].IsNullOrEmpty())
            {
                Debug.LogWarning("A asset XML node in displayCollectionHelper/collection is missing the \"name\" attribute (e.g. name=\"Tileset01_Large_Grass01\"");
                continue;
            }

            // Now we can add an AssetConfig instance to our list of assets in the collection.
            AssetConfig assetConfig = AssetConfig.CreateAssetConfigObject(assetConfigNode);

            // Synthesis an absolute "state" for consistency with legacy behaviors.
            assetConfig.state = xmlNode.Attributes["name"].Value + "_" + assetConfigNode.Attributes["name"].Value;
            assetConfig.assetName = assetConfigNode.Attributes["name"].Value;
            Assets.Add(assetConfig);
        }
    }

    /// <summary>
    /// Gets the Image.Name to AssetConfig relation.
    /// </summary>
    public List<AssetConfig> Assets
    {
        get
        {
            return m_assets;
        }
    }
}

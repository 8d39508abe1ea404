/*
 * Builds a name-keyed table of display collections from the child "collection" elements of a
 * config node, then passes the owning entity controller to ConfigMgr for further setup.
 * StaticXmlConfig replaces the whole table on each call, so Collections exposes whatever the
 * latest load produced; nodes without attributes or a name are skipped with a warning, and
 * collections with no assets are dropped.
 */
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

public class DisplayCollectionHelper
{

    readonly EntityController m_entityController;
    Dictionary<string, DisplayCollection> m_collections = new Dictionary<string, DisplayCollection>();

    public DisplayCollectionHelper(EntityController entityController)
    {
        m_entityController = entityController;
    }

    public Dictionary<string, DisplayCollection> Collections
    {
        get { return m_collections; }
    }

    public void StaticXmlConfig(XmlNode xml)
    {
        // A fresh dictionary on each call means a reload discards every earlier collection, even
        // when the new XML yields none.
        m_collections = new Dictionary<string, DisplayCollection>();

        XmlNodeList collectionNodes = xml.SelectNodes("collection");
        if (collectionNodes.IsNullOrEmpty())
        {
            Debug.LogWarning("displayCollectionHelper has no collections");
            return;
        }

        foreach (XmlNode node in collectionNodes)
        {
            if (node.Attributes.IsNullOrEmpty())
            {
                Debug.LogWarning("A collection XML node in displayCollectionHelper has no attributes (e.g. name=\"Trees\"");
                continue;
            }

            if (node.Attributes["name"].IsNullOrEmpty())
            {
                Debug.LogWarning("A collection XML node in displayCollectionHelper is missing the \"name\" attribute (i.e. name=\"Trees\"");
                continue;
            }

            string collectionName = node.Attributes["name"].Value;

            DisplayCollection collection = new DisplayCollection(node);
            if (collection.Assets.Count > 0)
            {
                // Indexer assignment rather than Add, so a later node with a duplicate name
                // overwrites the earlier collection instead of throwing.
                m_collections[collectionName] = collection;
            }
        }

        ConfigMgr.ConfigureDisplayCollectionHelper(m_entityController);
    }
}

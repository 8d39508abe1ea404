using System.Collections.Generic;
using System.Xml;

/*
Caches the results of SelectSingleNode and SelectNodes per parent node and path,
so that repeated lookups with the same parent and path are answered from the cache.
*/
public class XmlCacher {
	/// <summary>
	/// Never assigned here; whatever sets it decides which cache the game shares.
	/// </summary>
	public static XmlCacher instance;
	/// <summary>
	/// Entries are keyed by node reference and are never removed, so the cache holds every queried
	/// node and its document alive for the cacher's lifetime.
	/// </summary>
	Dictionary<XmlNode, Dictionary<string, XmlNode>> m_selectSingleNodeCache;
	Dictionary<XmlNode, Dictionary<string, XmlNodeList>> m_selectNodeListCache;
	
	public XmlCacher () {
		m_selectSingleNodeCache = new Dictionary<XmlNode, Dictionary<string, XmlNode>> ();
		m_selectNodeListCache = new Dictionary<XmlNode, Dictionary<string, XmlNodeList>> ();
	}
	/// <summary>
	/// The first lookup for a parent and path runs the XPath query and stores the result, even a
	/// null one, so a missing node is not searched for again.
	/// </summary>
	public XmlNode SelectSingleNode(XmlNode parentNode, string path) {
		if (!m_selectSingleNodeCache.ContainsKey (parentNode)) {
			m_selectSingleNodeCache[parentNode] = new Dictionary<string, XmlNode>();
		}
		if (!m_selectSingleNodeCache[parentNode].ContainsKey (path)) {
			m_selectSingleNodeCache[parentNode][path] = parentNode.SelectSingleNode(path);
		}
		return m_selectSingleNodeCache[parentNode][path];
	}

	public XmlNodeList SelectNodes(XmlNode parentNode, string path) {
		if (!m_selectNodeListCache.ContainsKey (parentNode)) {
			m_selectNodeListCache[parentNode] = new Dictionary<string, XmlNodeList>();
		}
		if (!m_selectNodeListCache[parentNode].ContainsKey (path)) {
			// The stored XmlNodeList is handed back on every later call, so any change to it or to
			// the document is seen by every caller.
			m_selectNodeListCache[parentNode][path] = parentNode.SelectNodes(path);
		}
		return m_selectNodeListCache[parentNode][path];
	}
}

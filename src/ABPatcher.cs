/*
 * Applies a signed list of XML edits from one document to another. Apply first calls IsValid,
 * which rebuilds a string from every Change element's action, xpath, value and inner XML, hashes
 * it with MD5 and compares the hex result to the Variant's signature attribute. Only on a match
 * does Apply walk the same Change elements in document order and modify an attribute, append a
 * child or remove a node in the source document. Changes that miss their target are logged and
 * skipped, and later ones still run.
 */
using  System.Xml;
using  System.Security.Cryptography;
using  System.Text;

public static class ABPatcher {

	/// <summary>
	/// One MD5 instance is shared by every IsValid call.
	/// </summary>
	private static readonly MD5 MD5 = MD5.Create();
				
	public static void Apply(XmlDocument xml, XmlDocument source) {
		// When the signature check fails, no change is applied at all.
		if (IsValid(xml)) {
			var variantChanges = xml.SelectNodes("/Variant/Change");
			DBG.Assert(variantChanges != null);
			foreach (XmlNode node in variantChanges) {
				DBG.Assert(node.Attributes != null);
				DBG.Assert(node.Attributes["xpath"] != null);
				DBG.Assert(node.Attributes["action"] != null);
				string xpath = node.Attributes["xpath"].Value;
				string action = node.Attributes["action"].Value;
				
				if (action == "modify") {
					// The xpath must select an attribute, not an element; the "value" attribute is
					// present because IsValid rejects any Change without it.
					XmlAttribute attribute = source.SelectSingleNode(xpath) as XmlAttribute;
					string replace = node.Attributes["value"].Value;
					if (attribute == null || replace == null) {
						DBG.Log(string.Format("{0} is not an attribute.", xpath), DBG.LogSeverity.WARN);
						continue;
					}
					attribute.Value = replace;
				}
				else if (action == "add") {
					XmlNode curNode = source.SelectSingleNode(xpath);
					// Only the first child of the Change element is appended; any further children
					// are ignored.
					XmlNode newNode = node.FirstChild;
					if (curNode == null || newNode == null) {
						DBG.Log(string.Format("{0} is not a node.", xpath), DBG.LogSeverity.WARN);
						continue;
					}
					// The new node belongs to the variant document, so it is imported into the
					// source document before it can be appended.
					XmlNode imported = curNode.OwnerDocument.ImportNode(newNode, true);
					curNode.AppendChild(imported);
				}
				else if (action == "remove") {
					XmlNode curNode = source.SelectSingleNode(xpath);
					if (curNode == null) {
						DBG.Log(string.Format("{0} is not a node.", xpath), DBG.LogSeverity.WARN);
						continue;
					}
					curNode.ParentNode.RemoveChild(curNode);
				}
			}
		}
	}

	private static bool IsValid(XmlDocument xml) {
		var variant = xml.SelectSingleNode("/Variant");
		var variantChanges = xml.SelectNodes("/Variant/Change");
		// A missing Variant root or signature attribute fails validation, so Apply does nothing.
		if (variant == null || variantChanges == null || variant.Attributes == null || variant.Attributes["signature"] == null) {
			DBG.Log(string.Format("{0} is improperly formatted", xml.OuterXml));
			return false;
		}
		string signature = variant.Attributes["signature"].Value;
		
		var builder = new StringBuilder();
		
		foreach (XmlNode node in variantChanges) {
			XmlAttribute action, xpath, value;
			
			if (node.Attributes == null ||
			    (xpath = node.Attributes["xpath"]) == null ||
			    (action = node.Attributes["action"]) == null ||
			    (value = node.Attributes["value"]) == null) {
				DBG.Log(string.Format("A node in {0} is missing an xpath, action or value attribute.", xml.OuterXml));
				return false;
			}
			
			string act = action.Value;
			string xp = xpath.Value;
			string val = value.Value;
			
			
			string inner = node.InnerXml;
			
			// Fixed separator strings sit between the fields, so moving text from one field into
			// another changes the hashed string.
			builder.AppendFormat("SNC{0}LANRATRA{1}SNC{2}LANRATRA{3}SNC", act, xp, val, inner);
		}
		
		byte[] hash = MD5.ComputeHash(Encoding.UTF8.GetBytes(builder.ToString()));
		builder = new StringBuilder();
		// Each byte becomes two lowercase hex digits (0x0A gives "0a"), and the comparison below
		// is case-sensitive.
		foreach (byte b in hash) {
            builder.Append(b.ToString("x2"));
		}
		
		// string signature indicates nothing has changed in the tree.
		string computedSignature = builder.ToString();		
		if (computedSignature != signature) {
			DBG.Log(string.Format("WARNING: DETECTED CLIENT-SIDE MODIFICATION OF EXPERIMENT."), DBG.LogSeverity.WARN);
		}
		return computedSignature == signature;
	}
	
}

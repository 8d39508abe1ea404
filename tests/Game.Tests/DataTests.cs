using System.Xml;
using Xunit;

public class DataTests
{
	static XmlDocument Xml(string text)
	{
		var doc = new XmlDocument();
		doc.LoadXml(text);
		return doc;
	}

	[Fact]
	public void XmlCacherServesRepeatedQueriesFromTheCacheOnlyForTheSameNode()
	{
		var doc = Xml("<root><a><x v='1'/></a><b><x v='2'/></b></root>");
		var cacher = new XmlCacher();
		XmlNode a = doc.SelectSingleNode("/root/a"), b = doc.SelectSingleNode("/root/b");
		XmlNode first = cacher.SelectSingleNode(a, "x");
		XmlNodeList list = cacher.SelectNodes(a, "x");
		a.RemoveChild(first);

		// The node is gone from the document, but the cached answers stay.
		Assert.Same(first, cacher.SelectSingleNode(a, "x"));
		Assert.Same(list, cacher.SelectNodes(a, "x"));
		Assert.Equal("2", cacher.SelectSingleNode(b, "x").Attributes["v"].Value);
		Assert.Null(cacher.SelectSingleNode(a, "missing"));
	}

	[Fact]
	public void IncrementedCallbackRunsItsActionOnceWhenTheCountReachesTheThreshold()
	{
		int completed = 0, raised = 0;
		var callback = new IncrementedCallback(3, () => completed++);
		callback.Incremented += (s, e) => raised++;
		callback.Increment();
		callback.Increment();
		Assert.Equal(0, completed);
		callback.Increment();
		callback.Increment();
		Assert.Equal(1, completed);
		Assert.Equal(3, raised);
		Assert.Equal(3, callback.Count);
	}
}

/*
 * Unit tests for library classes that need no scene: XmlCacher, IncrementedCallback, ABPatcher's
 * signed variants, the LANRATRA bundle format and its helpers, XML-configured data classes,
 * PriorityTree, the pooled NemesisPathing Path and the memory statistics tools. Several of these
 * keep static state, so their tests call StaticInit or ResetAllocLog first. Expected logging is
 * counted with LogCapture by log type and message fragment. Sign builds signatures the way
 * ABPatcher is expected to check them, and Variant wraps three changes in a Variant document.
 */
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using NemesisPathing;
using Path = NemesisPathing.Path;
using UnityEngine;
using Xunit;

public class LibraryTests
{
	/// <summary>
	/// Parses a literal into an XmlDocument; malformed text throws from LoadXml.
	/// </summary>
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
		// Both queries run once against a, so their answers are cached before the document
		// changes.
		XmlNode first = cacher.SelectSingleNode(a, "x");
		XmlNodeList list = cacher.SelectNodes(a, "x");
		a.RemoveChild(first);

		// The node is gone from the document, but the cached answers stay.
		Assert.Same(first, cacher.SelectSingleNode(a, "x"));
		Assert.Same(list, cacher.SelectNodes(a, "x"));
		// The same xpath on another node is not served from a's cache: b gives its own x, with v
		// 2.
		Assert.Equal("2", cacher.SelectSingleNode(b, "x").Attributes["v"].Value);
		// An xpath with no match gives null.
		Assert.Null(cacher.SelectSingleNode(a, "missing"));
	}

	[Fact]
	public void IncrementedCallbackRunsItsActionOnceWhenTheCountReachesTheThreshold()
	{
		int completed = 0, raised = 0;
		// Threshold 3: the action is to run when the count reaches 3.
		var callback = new IncrementedCallback(3, () => completed++);
		callback.Incremented += (s, e) => raised++;
		callback.Increment();
		callback.Increment();
		Assert.Equal(0, completed);
		callback.Increment();
		// The fourth increment is past the threshold: the action does not run again, the event is
		// not raised and Count stays at 3.
		callback.Increment();
		Assert.Equal(1, completed);
		Assert.Equal(3, raised);
		Assert.Equal(3, callback.Count);

		// Two calls that wait on the lock while the count is one short complete it once.
		var racing = new IncrementedCallback(2, () => completed++);
		System.Threading.Thread[] late = null;
		// On the first raise, with the count at 1, the handler starts two threads that call
		// Increment and sleeps 200 ms so both are waiting before it returns; every later raise
		// returns at once.
		racing.Incremented += (s, e) =>
		{
			if (late != null)
				return;
			late = new[] { new System.Threading.Thread(racing.Increment), new System.Threading.Thread(racing.Increment) };
			foreach (var thread in late)
				thread.Start();
			System.Threading.Thread.Sleep(200);
		};
		racing.Increment();
		foreach (var thread in late)
			thread.Join();
		// completed was already 1 from the first part, so 2 means the race ran the action once,
		// and Count stops at the threshold 2 although three increments were made.
		Assert.Equal((2, 2), (completed, racing.Count));
	}

	// The variant's signature: MD5 over each change's action, xpath, value and inner XML.
	static string Sign(params (string action, string xpath, string value, string inner)[] changes)
	{
		// Each change appends action, xpath, value and inner XML between fixed markers to one
		// string; its UTF-8 bytes are hashed and written as 32 lowercase hex digits.
		var builder = new StringBuilder();
		foreach (var c in changes)
			builder.AppendFormat("SNC{0}LANRATRA{1}SNC{2}LANRATRA{3}SNC", c.action, c.xpath, c.value, c.inner);
		var hex = new StringBuilder();
		foreach (byte b in MD5.HashData(Encoding.UTF8.GetBytes(builder.ToString())))
			hex.Append(b.ToString("x2"));
		return hex.ToString();
	}

	/// <summary>
	/// Three changes: set the unit's hp attribute to 50, append an extra element to the root,
	/// remove old; the signature goes in as given.
	/// </summary>
	static string Variant(string signature)
	{
		return "<Variant signature='" + signature + "'>" +
			"<Change action='modify' xpath='/Config/unit/@hp' value='50'/>" +
			"<Change action='add' xpath='/Config' value=''><extra id='3'/></Change>" +
			"<Change action='remove' xpath='/Config/old' value=''/>" +
			"</Variant>";
	}

	const string SOURCE = "<Config><unit hp='10'/><old/></Config>";

	[Fact]
	public void ABPatcherAppliesASignedVariantAndRefusesAnAlteredOne()
	{
		// The inner XML of the add change is written the way .NET serializes the parsed element,
		// with a space before />; the other changes have none.
		string signature = Sign(("modify", "/Config/unit/@hp", "50", ""), ("add", "/Config", "", "<extra id=\"3\" />"), ("remove", "/Config/old", "", ""));
		XmlDocument source = Xml(SOURCE);
		ABPatcher.Apply(Xml(Variant(signature)), source);
		// All three changes applied: hp is 50, extra is appended last and old is removed.
		Assert.Equal("<Config><unit hp=\"50\" /><extra id=\"3\" /></Config>", source.OuterXml);

		XmlDocument untouched = Xml(SOURCE);
		using (var log = new LogCapture())
		{
			// A signature that does not match must log one warning and leave the target document
			// as it was.
			ABPatcher.Apply(Xml(Variant("0123456789abcdef0123456789abcdef")), untouched);
			Assert.Equal(1, log.Count(LogType.Warning, "CLIENT-SIDE MODIFICATION"));
		}
		Assert.Equal(Xml(SOURCE).OuterXml, untouched.OuterXml);
	}

	[Fact]
	public void BundleReadsBackItsAssetsAndRefusesAnotherFormat()
	{
		string file = System.IO.Path.GetTempFileName();
		// 4 by 2 pixels of A8 at one byte each make the 8 data bytes.
		var texture = new LANRATRATextureAsset { Name = "tex", Type = LANRATRAAsset.AssetType.TEXTURE, Width = 4, Height = 2, MipLevels = 1, Format = LANRATRATextureAsset.TextureFormat.A8, Data = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 } };
		var sameSize = new LANRATRATextureAsset { Name = "tex2", Type = LANRATRAAsset.AssetType.TEXTURE, Width = 4, Height = 2, MipLevels = 1, Format = LANRATRATextureAsset.TextureFormat.A8, Data = new byte[] { 9, 9, 9, 9, 9, 9, 9, 9 } };
		var simple = new LANRATRASimpleAtlasAsset { Name = "ui", Type = LANRATRAAsset.AssetType.SIMPLE_ATLAS, TextureName = "ui_tex", ShaderName = "Unlit", Width = 64, Height = 32,
			Sprites = new[] { new LANRATRASimpleAtlasAsset.Sprite { Name = "button", Rect = new Vector4(1, 2, 3, 4), Border = new Vector4(5, 6, 7, 8), Padding = new Vector4(9, 10, 11, 12) } } };
		var complex = new LANRATRAComplexAtlasAsset { Name = "ui", Type = LANRATRAAsset.AssetType.COMPLEX_ATLAS, TextureName = "hero_tex", ShaderName = "Cutout",
			Sprites = new[] { new LANRATRAComplexAtlasAsset.Sprite { Name = "hero", Positions = new[] { new Vector2(0, 1), new Vector2(2, 3) }, UVs = new[] { new Vector2(0.5f, 0.25f), new Vector2(1, 0) } } } };
		// Assets go in as texture, simple atlas, complex atlas, second texture; the two atlases
		// share the name ui.
		Assert.True(LANRATRABundle.BuildBundle(file, new LANRATRAAsset[] { texture, simple, complex, sameSize }));

		LANRATRABundle bundle = LANRATRABundle.FromFile(file);
		// Names read back in build order, the repeated name kept.
		Assert.Equal(new[] { "tex", "ui", "ui", "tex2" }, System.Array.ConvertAll(bundle.Assets, a => a.Name));
		var tex = (LANRATRATextureAsset)bundle.LoadAsset("tex", LANRATRAAsset.AssetType.TEXTURE);
		Assert.Equal((4, 2), (tex.Width, tex.Height));
		Assert.Equal(texture.Data, tex.Data);
		// A second texture of the same size leaves the first one's pixels alone.
		var tex2 = (LANRATRATextureAsset)bundle.LoadAsset("tex2", LANRATRAAsset.AssetType.TEXTURE);
		Assert.Equal(texture.Data, tex.Data);
		Assert.Equal(sameSize.Data, tex2.Data);
		// With two assets named ui, the type asked for picks one: the simple atlas here, the
		// complex one below.
		var atlas = (LANRATRASimpleAtlasAsset)bundle.LoadAsset("ui", LANRATRAAsset.AssetType.SIMPLE_ATLAS);
		// A Padding.w of 12 checks that the last float of the sprite's last Vector4 comes back.
		Assert.Equal(("ui_tex", "Unlit", 64, 32, "button", 12f), (atlas.TextureName, atlas.ShaderName, atlas.Width, atlas.Height, atlas.Sprites[0].Name, atlas.Sprites[0].Padding.w));
		var mesh = (LANRATRAComplexAtlasAsset)bundle.LoadAsset("ui", LANRATRAAsset.AssetType.COMPLEX_ATLAS);
		Assert.Equal(("hero_tex", "hero", 3f, 0.25f), (mesh.TextureName, mesh.Sprites[0].Name, mesh.Sprites[0].Positions[1].y, mesh.Sprites[0].UVs[0].y));
		// An unknown name gives null.
		Assert.Null(bundle.LoadAsset("missing", LANRATRAAsset.AssetType.TEXTURE));

		// Eight bytes of another format: FromFile must log one error and give null.
		File.WriteAllBytes(file, new byte[] { 0x42, 0x48, 0x47, 0x02, 0, 0, 0, 0 });
		using (var log = new LogCapture())
		{
			Assert.Null(LANRATRABundle.FromFile(file));
			Assert.Equal(1, log.Count(LogType.Error, "not in the correct format"));
		}
		File.Delete(file);
	}

	[Fact]
	public void TextureOfTheWrongSizeFailsTheBuild()
	{
		string file = System.IO.Path.GetTempFileName();
		// 4 by 4 pixels at four bytes each for RGBA32 would be 64 bytes; with 3 bytes of data
		// BuildBundle must return false and log the size error once.
		var texture = new LANRATRATextureAsset { Name = "bad", Width = 4, Height = 4, MipLevels = 1, Format = LANRATRATextureAsset.TextureFormat.RGBA32, Data = new byte[3] };
		using (var log = new LogCapture())
		{
			Assert.False(LANRATRABundle.BuildBundle(file, new LANRATRAAsset[] { texture }));
			Assert.Equal(1, log.Count(LogType.Error, "invalid data size"));
		}
		File.Delete(file);
	}

	[Fact]
	public void UtilConvertsBytesChecksBase64AndRoundTripsJson()
	{
		// Round trips through the byte helpers: a negative int, a double and a string with a
		// non-ASCII letter.
		Assert.Equal(-1234, LANRATRAUtil.ConvertByteArrayToInt32(LANRATRAUtil.ConvertInt32ToByteArray(-1234)));
		Assert.Equal(2.5, LANRATRAUtil.ConvertByteArrayToDouble(LANRATRAUtil.ConvertDoubleToByteArray(2.5)));
		Assert.Equal("héllo", LANRATRAUtil.ConvertByteArrayToUTF8String(LANRATRAUtil.ConvertUTF8StringToByteArray("héllo")));

		var result = new LANRATRAUtil.ByteArrayRef();
		// Valid Base64 is decoded into result.Value.
		Assert.True(LANRATRAUtil.Base64_IsEncodedString(LANRATRAUtil.Base64_ByteArrayToEncodedString(new byte[] { 1, 2, 3 }), result));
		Assert.Equal(new byte[] { 1, 2, 3 }, result.Value);
		// Three characters are not valid Base64, and a failure is expected to reset result.Value
		// to null.
		Assert.False(LANRATRAUtil.Base64_IsEncodedString("abc", result));
		Assert.Null(result.Value);
		// A character outside the Base64 alphabet fails too; null input encodes to an empty
		// string.
		Assert.False(LANRATRAUtil.Base64_IsEncodedString("ab$=", result));
		Assert.Equal("", LANRATRAUtil.Base64_ByteArrayToEncodedString(null));

		// The integer goes in as a long, and the round trip is expected to give back a long.
		var json = new Dictionary<string, object> { { "name", "fort" }, { "level", 3L }, { "tags", new List<object> { "a", "b" } } };
		var back = (Dictionary<string, object>)LANRATRAUtil.ConvertByteArrayToJSONObject(LANRATRAUtil.ConvertJSONObjectToByteArray(json));
		Assert.Equal("fort", back["name"]);
		Assert.Equal(3L, back["level"]);
		Assert.Equal(new List<object> { "a", "b" }, back["tags"]);
		// 129 is rounded up to a multiple of 64: 128 is too small, so the result is 192.
		Assert.Equal(192, LANRATRAUtil.QuantizeUpOrSameInt(129, 64));
	}

	[Fact]
	public void XmlDataClassesReadTheirConfig()
	{
		// order is expected to count from 1 in document order, and a missing title to give null.
		Credits.Init(Xml("<credits><credit name='Ann' title='Art'/><credit name='Bo'/></credits>").DocumentElement);
		Assert.Equal(("Ann", "Art", 1), (Credits.GetCredits()[0].name, Credits.GetCredits()[0].title, Credits.GetCredits()[0].order));
		Assert.Equal(("Bo", null, 2), (Credits.GetCredits()[1].name, Credits.GetCredits()[1].title, Credits.GetCredits()[1].order));

		RecipeOutput output = RecipeOutput.ByXml(Xml("<output type='currency' name='GEMS' amount='25'/>").DocumentElement);
		Assert.Equal(("currency", TagEnum.GEMS, 25), (output.type, output.name, output.amount));
		// A name that is not a TagEnum value is expected to map to DEFAULT.
		Assert.Equal(TagEnum.DEFAULT, RecipeOutput.ByXml(Xml("<output name='no_such_tag'/>").DocumentElement).name);

		var effect = new EffectModel();
		// Two particles by size: 0 to 1.5 gives fx/small.prefab, 1.5 to 3 gives fx/big, whose path
		// has no extension.
		effect.Init(Xml("<effect name='fire'><particle sizeMin='0' sizeMax='1.5' path='fx/small.prefab'/><particle sizeMin='1.5' sizeMax='3' path='fx/big'/></effect>").DocumentElement);
		string fx = System.IO.Path.Combine(System.AppContext.BaseDirectory, "Resources", "fx");
		// Only small.prefab is written, under Resources beside the test binaries, so the big
		// particle fails to load; the finally block removes the folder.
		Directory.CreateDirectory(fx);
		File.WriteAllText(System.IO.Path.Combine(fx, "small.prefab"), "");
		try
		{
			using (var log = new LogCapture())
			{
				GameObject particle = effect.GetParticle(1f);
				Assert.Equal("small", particle?.name);
				// Size 0 gives the same object as size 1, so the loaded particle is reused.
				Assert.Same(particle, effect.GetParticle(0f));
				// Size 2 falls in the big range, whose load fails; 5 falls in no range and is
				// expected to log nothing, so one error in all, naming the path with .prefab
				// added.
				Assert.Null(effect.GetParticle(2f));
				Assert.Null(effect.GetParticle(5f));
				Assert.Equal(1, log.Count(LogType.Error, "Failed to load particle prefab"));
				Assert.Equal(1, log.Count(LogType.Error, "Failed to load particle prefab fx/big.prefab"));
			}
		}
		finally
		{
			Directory.Delete(fx, true);
		}
	}

	[Fact]
	public void PriorityTreePopsInPriorityOrderAndRefusesPastItsCapacity()
	{
		// The static state is set up before any tree is made.
		PriorityTree.StaticInit();
		var tree = new PriorityTree();
		tree.Init();
		foreach (int p in new[] { 5, 1, 9, 3, 7, 2 })
			tree.Push(new PriorityTreeNode { priority = p, key = (uint)p * 10 });
		Assert.True(tree.HasKey(30));
		var popped = new List<int>();
		while (!tree.IsEmpty())
			popped.Add(tree.Pop().priority);
		// Pops come out lowest priority first.
		Assert.Equal(new[] { 1, 2, 3, 5, 7, 9 }, popped);

		using (var log = new LogCapture())
		{
			// 3600 pushes with priorities 3600 down to 1 into the emptied tree; exactly one of
			// them is refused with an error.
			for (int i = 0; i < 3600; i++)
				tree.Push(new PriorityTreeNode { priority = 3600 - i, key = (uint)i });
			Assert.Equal(1, log.Count(LogType.Error, "Too many items added"));
		}
		// Pops give 2 then 3, so the one refused push was the last, priority 1, and 3599 fit.
		Assert.Equal(2, tree.Pop().priority);
		Assert.Equal(3, tree.Pop().priority);
		tree.Clear();
		tree.ClearTree();
	}

	[Fact]
	public void PathReturnsToItsPoolWhenTheLastReferenceIsReleased()
	{
		Path.StaticInit();
		Path path = Path.GetNewItem();
		path.PushNode(new XYPair(5, 2));
		Assert.Equal(2053u, path.PeekNode(0).hash);
		// AddRef makes two holders, so one Release must not return the path to the pool: the next
		// GetNewItem gives a different object.
		path.AddRef();
		path.Release();
		Path other = Path.GetNewItem();
		Assert.NotSame(path, other);
		// The last Release invalidates and empties the path and puts it back, so the next
		// GetNewItem hands out the same object.
		path.Release();
		Assert.False(path.Valid);
		Assert.Equal(0, path.Count);
		Assert.Same(path, Path.GetNewItem());
	}

	[Fact]
	public void MemoryToolsCountAllocationsAndReportSnapshots()
	{
		// The alloc log is static, so it is cleared first.
		MemStats.ResetAllocLog();
		MemStats.StartScope("load");
		MemStats.Log(new List<int>());
		MemStats.Log(new List<int>());
		// An int logged in the same scope is not counted with the two lists.
		MemStats.Log(3);
		MemStats.EndScope("load");
		using (var log = new LogCapture())
		{
			MemStats.PrintAllocLog();
			// PrintAllocLog reports at Error level, one tab-separated line of scope, type name and
			// count: two List<int> in load.
			Assert.Equal(1, log.Count(LogType.Error, "load\tSystem.Collections.Generic.List`1[System.Int32]\t2"));
		}

		// A snapshot label is reported as "K: label : ", and a block begun with Start and ended
		// with End as "1 block * ".
		MemoryUsageTracker.Start();
		MemoryUsageTracker.Snapshot("after");
		MemoryUsageTracker.Start("block");
		// One megabyte held across Start and End; the NotNull check at the end keeps the array
		// reachable until then.
		var keep = new byte[1 << 20];
		MemoryUsageTracker.End("block");
		string info = MemoryUsageTracker.GetMemoryUsageInfo();
		Assert.Contains("1 block * ", info);
		Assert.Contains("K: after : ", info);
		Assert.NotNull(keep);
	}
}

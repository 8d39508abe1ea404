/*
 * Reads and writes a bundle file that packs texture and sprite-atlas assets behind a small index.
 * BuildBundle writes a header, a table of type and absolute data offset for each asset, then all
 * names, then each asset's serialized bytes. FromFile runs ParseHeader to rebuild that table in
 * memory without reading any asset data. LoadAsset later reopens the file, seeks to an entry's
 * offset and passes the stream to LANRATRAAsset.Create, which picks the concrete class from the
 * type and lets its Load read its own fields. Each concrete asset's Save and Load must write and
 * read the same fields in the same order.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

public abstract class LANRATRAAsset
{
	public enum AssetType
	{
		TEXTURE,
		SIMPLE_ATLAS,
		COMPLEX_ATLAS
	}

	/// <summary>
	/// Maps each stored type code to the class Create instantiates; an enum value missing from this
	/// map makes Create return null.
	/// </summary>
	private static Dictionary<AssetType, Type> TYPE_MAP = new Dictionary<AssetType, Type>()
	{
		{ AssetType.TEXTURE, typeof(LANRATRATextureAsset) },
		{ AssetType.SIMPLE_ATLAS, typeof(LANRATRASimpleAtlasAsset) },
		{ AssetType.COMPLEX_ATLAS, typeof(LANRATRAComplexAtlasAsset) },
	};

	/// <summary>
	/// Returns null when the type is unmapped, the instance isn't an LANRATRAAsset, or Load returns
	/// false. Name and Type are set before Load so Load can use them.
	/// </summary>
	public static LANRATRAAsset Create(string name, AssetType type, Stream stream)
	{
		Type ctype;
		if (TYPE_MAP.TryGetValue(type, out ctype))
		{
			// Activator.CreateInstance needs a public parameterless constructor on each mapped
			// class.
			LANRATRAAsset asset = Activator.CreateInstance(ctype) as LANRATRAAsset;
			if (asset != null)
			{
				asset.Name = name;
				asset.Type = type;
                if (asset.Load(stream))
				{
					return asset;
				}
			}
		}

		return null;
	}

	public string Name;
	public AssetType Type;
	public abstract bool Load(Stream stream);
	public abstract bool Save(Stream stream);
}
public class LANRATRABundle
{
	public class AssetInfo
	{
		public string Name;
		public LANRATRAAsset.AssetType Type;
		/// <summary>
		/// Absolute byte position of the asset's data from the start of the bundle file, not from
		/// the data section.
		/// </summary>
		public int DataOffset;
	}

	public string Filename;
	/// <summary>
	/// Kept in the order the entries appear in the file, so an index here is also the index
	/// LoadAsset(int) takes.
	/// </summary>
	public AssetInfo[] Assets;

	const uint LANRATRA_MAGIC = 0x00474842; // "LANRATRA\0"
	const byte VERSION = 0x01;

	public static LANRATRABundle FromFile(string filename)
	{
		LANRATRABundle result = new LANRATRABundle();
		result.Filename = filename;

		bool succeed = result.ParseHeader();

		// Null only when ParseHeader returns false on a magic mismatch; a truncated file throws
		// from BinaryReader instead.
		return succeed ? result : null;
	}

	public LANRATRAAsset LoadAsset(string name, LANRATRAAsset.AssetType type)
	{
        using (new ScopeProfiler("LoadAsset", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
        {
            // Linear scan returning the first entry matching both name and type, so one name can
            // exist once per asset type.
            for (int i = 0; i < Assets.Length; i++)
            {
                if (Assets[i].Type == type && Assets[i].Name == name)
                    return LoadAsset(i);
            }

            return null;
        }
	}

	public LANRATRAAsset LoadAsset(int idx)
	{
		if (idx < 0 || idx >= Assets.Length)
			return null;

		// Opens the file afresh on every call, so Filename must still name the file ParseHeader
		// read. The stream closes when Create returns, so Load must read everything it needs
		// before returning.
		using (FileStream file = File.OpenRead(Filename))
		{
			file.Seek(Assets[idx].DataOffset, SeekOrigin.Begin);
            return LANRATRAAsset.Create(Assets[idx].Name, Assets[idx].Type, file);
		}
	}

	private bool ParseHeader()
	{
		using (FileStream file = File.OpenRead(Filename))
		{
			BinaryReader reader = new BinaryReader(file);

			// Check magic
			uint magic = reader.ReadUInt32 ();
			// The stored magic is LANRATRA_MAGIC with VERSION in the top byte, so 0x00474842 | (1 <<
			// 24) = 0x01474842. A file from another version fails here before any table is read.
			if (magic != (LANRATRA_MAGIC | ((uint)VERSION << 24)))
			{
                DBG.Log("LANRATRABundle was not in the correct format", DBG.LogSeverity.ERROR);
				return false;
			}
				
			// Assets
			int num_assets = reader.ReadInt32 ();
			Assets = new AssetInfo[num_assets];
			// Types and offsets come first for all entries, then all names, matching the order
			// BuildBundle writes them.
			for (int i = 0; i < num_assets; i++)
			{
				Assets [i] = new AssetInfo ();
				Assets [i].Type = (LANRATRAAsset.AssetType)reader.ReadInt32 ();
				Assets [i].DataOffset = reader.ReadInt32 ();
			}

			for (int i = 0; i < num_assets; i++)
			{
				int name_length = reader.ReadInt32 ();
				Assets[i].Name = System.Text.Encoding.UTF8.GetString (reader.ReadBytes (name_length));
			}
		}

		return true;
	}

	public static bool BuildBundle(string filename, LANRATRAAsset[] assets)
	{
		bool succeeded = true;

		using (FileStream file = File.Open(filename, FileMode.Create, FileAccess.Write))
		{
			BinaryWriter writer = new BinaryWriter(file);

			// Header
			writer.Write(LANRATRA_MAGIC | ((uint)VERSION << 24));
			// The count is written before any asset is saved, so the table always has one entry
			// per array element even when a Save fails.
			writer.Write(assets.Length);

			// Serialize
			MemoryStream names = new MemoryStream();
			// Names are buffered first because their total byte size is needed to know where the
			// data section starts.
			for (int i = 0; i < assets.Length; i++)
			{
				BinaryWriter names_writer = new BinaryWriter(names);
				byte[] nameBytes = System.Text.Encoding.UTF8.GetBytes(assets[i].Name);
				names_writer.Write (nameBytes.Length);
				names_writer.Write (nameBytes);
			}
			// Worked example: two assets named "a" and "bc" give names of (4+1)+(4+2)=11 bytes, so
			// the data section starts at 8 + 2*8 + 11 = 35.
			int data_offset = (4 * 2) + (assets.Length * 8) + (int)names.Position;
			MemoryStream data = new MemoryStream();

			// Assets
			for (int i = 0; i < assets.Length; i++)
			{
				writer.Write((int)assets[i].Type);
				// The offset is taken before Save appends to the data buffer, so it points at the
				// first byte that asset writes.
				writer.Write((int)(data_offset + data.Position));
				// A failed Save clears the result but the loop still writes every entry, so the
				// file is produced either way and the return value reports the failure.
				succeeded &= assets[i].Save(data);
			}

			// Append the names to the end of the stream
			names.WriteTo(file);

			// Append the data to the end of the stream
			data.WriteTo(file);

            names.Dispose();
            data.Dispose();

			// Flush to ensure writing has completed
			file.Flush();
		}

		return succeeded;
	}
}

public class LANRATRATextureAsset : LANRATRAAsset
{
	public enum TextureFormat
	{
		RGBA32 		= 0,
		RGB24		= 1,
		RGBA16		= 2,
		A8			= 3,

		ETC_RGB4 	= 4, 
		DXT1_RGB4 	= 5, 
		DXT5_RGBA8 	= 6, 
		ATC_RGB4 	= 7,
		ATC_RGBA8 	= 8,
		PVRTC_RGB2 	= 9,
		PVRTC_RGBA2 = 10,
		PVRTC_RGB4 	= 11,
		PVRTC_RGBA4 = 12,
	}

	public enum TextureWrapMode
	{
		Clamp,
		Repeat
	}

	public enum TextureFilterMode
	{
		Bilinear,
		Trilinear,
		Point
	}
	public int Width;
	public int Height;
	public int MipLevels;
	public TextureFormat Format;
	public TextureWrapMode WrapMode;
	public TextureFilterMode FilterMode;
	public byte[] Data;

	public override bool Load(Stream stream)
	{
		BinaryReader reader = new BinaryReader (stream);
		// The texture header is 8 bytes: two ushort dimensions and four single-byte fields, so
		// Width and Height range from 0 to 65535.
		Width = reader.ReadUInt16 ();
		Height = reader.ReadUInt16 ();
		MipLevels = reader.ReadByte ();
		Format = (TextureFormat)reader.ReadByte ();
		WrapMode = (TextureWrapMode)reader.ReadByte ();
		FilterMode = (TextureFilterMode)reader.ReadByte ();

        // Zero results for a format both lookup tables don't know, and also when MipLevels is 0.
        int dataSize = this.CalculateSize ();
        if (dataSize == 0)
        {
            DBG.Log("Encountered unknown format while loading LANRATRATextureAsset", DBG.LogSeverity.ERROR);
            return false;
        }

        // Each texture loads into an array of its own, so two textures of the same size never
        // share their pixels.
        if (Data == null)
        {
            Data = reader.ReadBytes(dataSize);
        }
        // Buffer exists? Use it.
        else
        {
            reader.Read(Data, 0, dataSize);
        }

		return true;
	}

	public override bool Save (Stream stream)
	{
		BinaryWriter writer = new BinaryWriter (stream);
		// Values above 65535 or 255 are truncated by these casts, and Load would then read back
		// different numbers.
		writer.Write ((ushort)Width);
		writer.Write ((ushort)Height);
		writer.Write ((byte)MipLevels);
		writer.Write ((byte)Format);
		writer.Write ((byte)WrapMode);
		writer.Write ((byte)FilterMode);

		// Data must hold exactly every mip level's bytes as CalculateSize computes them, or the
		// reader would lose its place in the stream.
		if (Data.Length != this.CalculateSize ())
		{
			LANRATRAAssetBuilder.LogError("Unable to save LANRATRATextureAsset due to invalid data size");
			return false;
		}

		writer.Write (Data);
		
		return true;
	}

	/// <summary>
	/// For block-compressed formats this is the average bits per pixel across a block, not the size
	/// of a single pixel.
	/// </summary>
	public static int GetBitsPerPixel (TextureFormat format)
	{
		switch (format)
		{
		case TextureFormat.RGBA32: 		return 32;
		case TextureFormat.RGB24: 		return 24;
		case TextureFormat.RGBA16: 		return 16;
		case TextureFormat.A8: 			return 8;
		case TextureFormat.ETC_RGB4: 	return 4;
		case TextureFormat.DXT1_RGB4: 	return 4;
		case TextureFormat.DXT5_RGBA8: 	return 8;
		case TextureFormat.ATC_RGB4: 	return 4;
		case TextureFormat.ATC_RGBA8: 	return 8;
		case TextureFormat.PVRTC_RGB2: 	return 2;
		case TextureFormat.PVRTC_RGBA2: return 2;
		case TextureFormat.PVRTC_RGB4: 	return 4;
		case TextureFormat.PVRTC_RGBA4: return 4;
		default: return 0;
		}
	}

	/// <summary>
	/// Blocks are square: CalculateSize pads both width and height up to a multiple of this value.
	/// </summary>
	public static int GetBlockWidth (TextureFormat format)
	{
		switch (format)
		{
		case TextureFormat.RGBA32: 		return 1;
		case TextureFormat.RGB24: 		return 1;
		case TextureFormat.RGBA16: 		return 1;
		case TextureFormat.A8: 			return 1;
		case TextureFormat.ETC_RGB4: 	return 4;
		case TextureFormat.DXT1_RGB4: 	return 4;
		case TextureFormat.DXT5_RGBA8: 	return 4;
		case TextureFormat.ATC_RGB4: 	return 4;
		case TextureFormat.ATC_RGBA8: 	return 4;
		case TextureFormat.PVRTC_RGB2: 	return 8;
		case TextureFormat.PVRTC_RGBA2: return 8;
		case TextureFormat.PVRTC_RGB4: 	return 8;
		case TextureFormat.PVRTC_RGBA4: return 8;
		default: return 0;
		}
	}

	/// <summary>
	/// Sums the byte size of each mip level, halving the dimensions per level and rounding up to
	/// whole blocks. Example: RGBA32 256x128 with 2 levels gives 256*128*4 + 128*64*4 = 163840.
	/// DXT1 6x6 with 1 level pads to 8x8, giving 8*8*4/8 = 32. A 4-pixel-wide PVRTC level still
	/// pads up to 8.
	/// </summary>
	private int CalculateSize()
	{
		int bpp = LANRATRATextureAsset.GetBitsPerPixel(Format);
		int blockWidth = LANRATRATextureAsset.GetBlockWidth(Format);

		int size = 0;

		for (int i = 0; i < MipLevels; i++)
		{
			int div = 1 << i;
			int w = (int)Math.Ceiling((float)Width / div / blockWidth) * blockWidth;
			int h = (int)Math.Ceiling((float)Height / div / blockWidth) * blockWidth;

			size += (w * h * bpp) / 8;
		}

		return size;
	}
}

public class LANRATRASimpleAtlasAsset : LANRATRAAsset
{
	public class Sprite
	{
		public string Name;
		public Vector4 Rect;
		public Vector4 Border;
		public Vector4 Padding;
	}

	public string TextureName;
	public string ShaderName;
	public int Width;
	public int Height;
	public Sprite[] Sprites;

	/// <summary>
	/// Layout: ushort sprite count, ushort-length-prefixed UTF-8 texture and shader names, ushort
	/// width and height, then for each sprite a prefixed name followed by 12 floats in the order
	/// Rect, Border, Padding, each as x, y, z, w.
	/// </summary>
	public override bool Load (Stream stream)
	{
		BinaryReader reader = new BinaryReader (stream);

		int spriteCount = reader.ReadUInt16 ();
		Sprites = new Sprite[spriteCount];

		int textureLen = reader.ReadUInt16 ();
		TextureName = System.Text.Encoding.UTF8.GetString (reader.ReadBytes (textureLen));

		int shaderLen = reader.ReadUInt16 ();
		ShaderName = System.Text.Encoding.UTF8.GetString (reader.ReadBytes (shaderLen));

		Width = reader.ReadUInt16 ();
		Height = reader.ReadUInt16 ();

		for (int i = 0; i < spriteCount; i++)
		{
			Sprite newSprite = new Sprite ();

			int nameLen = reader.ReadUInt16 ();
			newSprite.Name = System.Text.Encoding.UTF8.GetString (reader.ReadBytes (nameLen));
			// Rect is a struct field of the class instance, so assigning its components updates
			// the sprite in place.
			newSprite.Rect.x = reader.ReadSingle();
			newSprite.Rect.y = reader.ReadSingle();
			newSprite.Rect.z = reader.ReadSingle();
			newSprite.Rect.w = reader.ReadSingle();
			newSprite.Border.x = reader.ReadSingle();
			newSprite.Border.y = reader.ReadSingle();
			newSprite.Border.z = reader.ReadSingle();
			newSprite.Border.w = reader.ReadSingle();
			newSprite.Padding.x = reader.ReadSingle();
			newSprite.Padding.y = reader.ReadSingle();
			newSprite.Padding.z = reader.ReadSingle();
			newSprite.Padding.w = reader.ReadSingle();

			Sprites[i] = newSprite;
		}

		return true;
	}

	public override bool Save(Stream stream)
	{
		BinaryWriter writer = new BinaryWriter (stream);

		// Counts and name lengths are cast to ushort, so more than 65535 sprites or name bytes
		// would not round-trip.
		writer.Write ((ushort)Sprites.Length);

		byte[] texture_name = System.Text.Encoding.UTF8.GetBytes (TextureName);
		writer.Write ((ushort)texture_name.Length);
		writer.Write (texture_name);

		byte[] shader_name = System.Text.Encoding.UTF8.GetBytes (ShaderName);
		writer.Write ((ushort)shader_name.Length);
		writer.Write (shader_name);

		// Texture Info
		writer.Write ((ushort)Width);
		writer.Write ((ushort)Height);

		// Sprites
		foreach (Sprite sprite in Sprites)
		{
			byte[] sname = System.Text.Encoding.UTF8.GetBytes (sprite.Name);
			writer.Write ((ushort)sname.Length);
			writer.Write (sname);
			writer.Write (sprite.Rect.x);
			writer.Write (sprite.Rect.y);
			writer.Write (sprite.Rect.z);
			writer.Write (sprite.Rect.w);
			writer.Write (sprite.Border.x);
			writer.Write (sprite.Border.y);
			writer.Write (sprite.Border.z);
			writer.Write (sprite.Border.w);
			writer.Write (sprite.Padding.x);
			writer.Write (sprite.Padding.y);
			writer.Write (sprite.Padding.z);
			writer.Write (sprite.Padding.w);
		}

		return true;
	}
}

public class LANRATRAComplexAtlasAsset : LANRATRAAsset
{
	public class Sprite
	{
		public string Name;
		public Vector2[] Positions;
		public Vector2[] UVs;
	}

	public string TextureName;
	public string ShaderName;
	public Sprite[] Sprites;

	public override bool Load(Stream stream)
	{
		BinaryReader reader = new BinaryReader (stream);

		int spriteCount = reader.ReadUInt16 ();
		Sprites = new Sprite[spriteCount];

		int textureLen = reader.ReadUInt16 ();
		TextureName = System.Text.Encoding.UTF8.GetString (reader.ReadBytes (textureLen));

		int shaderLen = reader.ReadUInt16 ();
		ShaderName = System.Text.Encoding.UTF8.GetString (reader.ReadBytes (shaderLen));

		for (int i = 0; i < spriteCount; i++)
		{
			Sprite newSprite = new Sprite ();

			// Unlike the simple atlas, the int32 vertex count comes before the sprite name, and
			// one count sizes both the position and UV arrays.
			int vertCount = reader.ReadInt32 ();
			int nameLen = reader.ReadUInt16 ();
			newSprite.Name = System.Text.Encoding.UTF8.GetString (reader.ReadBytes (nameLen));

			newSprite.Positions = new Vector2[vertCount];
			for (int j = 0; j < vertCount; j++)
			{
				newSprite.Positions [j].x = reader.ReadSingle ();
				newSprite.Positions [j].y = reader.ReadSingle ();
			}

			newSprite.UVs = new Vector2[vertCount];
			for (int j = 0; j < vertCount; j++)
			{
				newSprite.UVs [j].x = reader.ReadSingle ();
				newSprite.UVs [j].y = reader.ReadSingle ();
			}

			Sprites [i] = newSprite;
		}

		return true;
	}

	public override bool Save(Stream stream)
	{
		BinaryWriter writer = new BinaryWriter (stream);

		writer.Write ((ushort)Sprites.Length);

		byte[] texture_name = System.Text.Encoding.UTF8.GetBytes (TextureName);
		writer.Write ((ushort)texture_name.Length);
		writer.Write (texture_name);

		byte[] shader_name = System.Text.Encoding.UTF8.GetBytes (ShaderName);
		writer.Write ((ushort)shader_name.Length);
		writer.Write (shader_name);

		foreach (Sprite sprite in Sprites)
		{
			// One shared count is written for both arrays, so mismatched lengths are refused
			// rather than written as data Load would misread.
			if (sprite.Positions.Length != sprite.UVs.Length)
			{
				LANRATRAAssetBuilder.LogError("Unable to save LANRATRAAtlasAsset due to invalid data size");
				return false;
			}

			writer.Write (sprite.Positions.Length);

			byte[] sname = System.Text.Encoding.UTF8.GetBytes (sprite.Name);
			writer.Write ((ushort)sname.Length);
			writer.Write (sname);

			// All positions are written before all UVs, the same order Load reads them back in.
			for (int i = 0; i < sprite.Positions.Length; i++)
			{
				writer.Write (sprite.Positions [i].x);
				writer.Write (sprite.Positions [i].y);
			}

			for (int i = 0; i < sprite.UVs.Length; i++)
			{
				writer.Write (sprite.UVs [i].x);
				writer.Write (sprite.UVs [i].y);
			}
		}

		return true;
	}
}

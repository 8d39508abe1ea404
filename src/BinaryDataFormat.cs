/// <summary>
/// Four data formats: none, plain JSON, gzipped JSON in Base64 (2), and raw gzipped JSON (3).
/// </summary>
public enum BinaryDataFormat
{
	None = 0,
	Json = 1,
	JsonGZipBase64 = 2,
	JsonGZip = 3,
}

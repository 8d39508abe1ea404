// Stand-in for Unity's UnityEngine.Object (the engine is not rebuilt here).
namespace UnityEngine
{
	public class Object
	{
	}
}

// Stand-in for Unity's Camera: nothing is rendered; the orthographic size is what zooming changes.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float orthographicSize = 5f;

		/// <summary>
		/// The first enabled camera on an active object, or null.
		/// </summary>
		public static Camera main
		{
			get
			{
				foreach (Camera camera in FindObjectsOfType<Camera>())
				{
					if (camera.enabled)
						return camera;
				}
				return null;
			}
		}
	}
}

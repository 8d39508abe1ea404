using System;
using System.Collections;
using System.Globalization;
using System.Xml;
using UnityEngine;

/// <summary>
/// The game's helpers: XML attribute readers, resource loading, timed callbacks and camera zooms.
/// </summary>
public static class Util
{
	/// <summary>
	/// The camera's orthographic size over a town, over the globe, and the time a zoom takes.
	/// </summary>
	private const float WORLD_CAMERA_SIZE = 5f;
	private const float GLOBE_CAMERA_SIZE = 10f;
	private const float WORLD_ZOOM_SECONDS = 0.5f;

	/// <summary>
	/// Calls the action on the transform and on every transform below it.
	/// </summary>
	public static void ApplyToHierarchy(Transform root, Action<Transform> action)
	{
		action(root);
		for (int i = 0; i < root.childCount; i++)
		{
			ApplyToHierarchy(root.GetChild(i), action);
		}
	}

	/// <summary>
	/// Sets the brightness of the object's material colour (1 is full brightness), keeping its
	/// alpha; an object with no renderer is left as it is.
	/// </summary>
	public static void ChangeBrightness(GameObject go, float brightness)
	{
		Renderer renderer = go.GetComponent<Renderer>();
		if (renderer != null)
		{
			Material material = renderer.material;
			material.color = new Color(brightness, brightness, brightness, material.color.a);
		}
	}

	/// <summary>
	/// Runs the action after the given seconds, on the owner's coroutines (so not if the owner's
	/// object is deactivated first), and only if the condition, when there is one, still holds.
	/// </summary>
	public static void WaitSeconds(MonoBehaviour owner, float seconds, Action action, CanDoDelegate condition)
	{
		owner.StartCoroutine(WaitSecondsRoutine(seconds, action, condition));
	}

	private static IEnumerator WaitSecondsRoutine(float seconds, Action action, CanDoDelegate condition)
	{
		yield return new WaitForSeconds(seconds);
		if (condition == null || condition())
		{
			action();
		}
	}

	/// <summary>
	/// Runs the action in the next frame, on Main's coroutines.
	/// </summary>
	public static void WaitForNextFrame(Action action)
	{
		Main.GetInstance().StartCoroutine(NextFrameRoutine(action));
	}

	private static IEnumerator NextFrameRoutine(Action action)
	{
		yield return null;
		action();
	}

	/// <summary>
	/// Zooms the main camera in from the globe to the town, then runs the callback.
	/// </summary>
	public static void DoEnterWorldZoomIn(Action onComplete)
	{
		Main.GetInstance().StartCoroutine(ZoomRoutine(WORLD_CAMERA_SIZE, onComplete));
	}

	/// <summary>
	/// Zooms the main camera out from the town to the globe, then runs the callback.
	/// </summary>
	public static void DoLeaveWorldZoomOut(Action onComplete)
	{
		Main.GetInstance().StartCoroutine(ZoomRoutine(GLOBE_CAMERA_SIZE, onComplete));
	}

	private static IEnumerator ZoomRoutine(float targetSize, Action onComplete)
	{
		Camera camera = Camera.main;
		float startSize = camera != null ? camera.orthographicSize : targetSize;
		for (float elapsed = 0f; elapsed < WORLD_ZOOM_SECONDS; elapsed += Time.deltaTime)
		{
			if (camera != null)
			{
				camera.orthographicSize = startSize + (targetSize - startSize) * (elapsed / WORLD_ZOOM_SECONDS);
			}
			yield return null;
		}
		if (camera != null)
		{
			camera.orthographicSize = targetSize;
		}
		onComplete();
	}

	/// <summary>
	/// The attribute's value, or null when the node has no such attribute.
	/// </summary>
	public static string XmlString(XmlNode node, string attribute)
	{
		XmlAttribute found = node.Attributes[attribute];
		return found == null ? null : found.Value;
	}

	/// <summary>
	/// 0 when the attribute is missing; a value that is not an integer throws.
	/// </summary>
	public static int XmlInt(XmlNode node, string attribute)
	{
		string value = XmlString(node, attribute);
		return value == null ? 0 : int.Parse(value, CultureInfo.InvariantCulture);
	}

	public static float XmlFloat(XmlNode node, string attribute)
	{
		string value = XmlString(node, attribute);
		return value == null ? 0f : float.Parse(value, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// TagEnum.DEFAULT when the attribute is missing or names no tag.
	/// </summary>
	public static TagEnum XmlTagEnum(XmlNode node, string attribute)
	{
		TagEnum tag;
		return Enum.TryParse(XmlString(node, attribute), out tag) ? tag : TagEnum.DEFAULT;
	}

	/// <summary>
	/// Loads from Resources; the asset's extension, when the path carries it, is dropped, as
	/// Resources paths have none.
	/// </summary>
	public static T LoadResource<T>(string path, string extension) where T : UnityEngine.Object
	{
		if (path.EndsWith(extension))
			path = path.Substring(0, path.Length - extension.Length);
		return Resources.Load<T>(path);
	}
}

// Stand-in for the NGUI widgets the scripts use. Nothing is drawn: a widget keeps its colour and
// text, a tweener moves its factor between 0 and 1 over its duration, and UIEventListener passes
// the tap (OnClick, which the host sends) to its delegate.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public Color color = Color.white;
}

public class UILabel : UIWidget
{
	public string text = "";
}

public class UISprite : UIWidget
{
}

public class UITexture : UIWidget
{
}

public class UITweener : MonoBehaviour
{
	public float duration = 1f;
	public float tweenFactor;

	/// <summary>
	/// 1 after PlayForward, -1 after PlayReverse, 0 before either.
	/// </summary>
	public int direction { get; private set; }

	public void PlayForward()
	{
		direction = 1;
		enabled = true;
	}

	public void PlayReverse()
	{
		direction = -1;
		enabled = true;
	}

	void Update()
	{
		tweenFactor += direction * Time.deltaTime / duration;
		if (tweenFactor >= 1f || tweenFactor <= 0f)
		{
			tweenFactor = tweenFactor >= 1f ? 1f : 0f;
			enabled = false;
		}
	}
}

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);

	public VoidDelegate onClick;

	void OnClick()
	{
		if (onClick != null)
			onClick(gameObject);
	}

	public static UIEventListener Get(GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		return listener != null ? listener : go.AddComponent<UIEventListener>();
	}
}

public class UISlider : UIWidget
{
	public float value;
}

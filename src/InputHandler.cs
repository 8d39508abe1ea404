/*
 * Both OnClick and ProcessClicks do the same steps: they play the UI click sound, call the event
 * subscribers, and then call the optional action. A null event or action is simply skipped.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

public class InputHandler : MonoBehaviour
{
  public delegate void OnClickEvent();
  public event OnClickEvent OnClickEventCallback;

  public Action OnClickAction = null;

  void OnClick()
  {
    AudioMgr.Play(TagEnum.ui_click);
    if (OnClickEventCallback != null)
    {
      OnClickEventCallback();
    }
    if (OnClickAction != null)
    {
      OnClickAction();
    }
  }

  public void ProcessClicks()
  {
    AudioMgr.Play(TagEnum.ui_click);
    if (OnClickEventCallback != null)
    {
      OnClickEventCallback();
    }
    if (OnClickAction != null)
    {
      OnClickAction();
    }
  }

  void Start()
  {
  }

  void Update()
  {
  }
}

// Stand-in for Unity's immediate-mode GUI: a button reads as pressed in the frame after the host
// pressed the button with that text (Press), in place of a tap on the screen.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class GUILayout
	{
		static readonly HashSet<string> s_pressed = new HashSet<string>();
		static readonly HashSet<string> s_thisFrame = new HashSet<string>();

		public static bool Button(string text)
		{
			return s_thisFrame.Contains(text);
		}

		/// <summary>
		/// The host's tap on the button with this text.
		/// </summary>
		public static void Press(string text)
		{
			s_pressed.Add(text);
		}

		internal static void BeginFrame()
		{
			s_thisFrame.UnionWith(s_pressed);
			s_pressed.Clear();
		}

		internal static void EndFrame()
		{
			s_thisFrame.Clear();
		}
	}
}

// Stand-in for the NGUI UI kit (global namespace): plain widgets holding what the add-on sets, a
// way for the host to click a button, and UIScreen, a dump of the active widget tree.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	public int depth;
	public int width = 100;
	public int height = 100;
	public Pivot pivot = Pivot.Center;
	public Color color = Color.white;
}

public class UILabel : UIWidget
{
	public enum Effect { None, Shadow, Outline, Outline8 }
	public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }

	public string text = "";
	public int fontSize = 16;
	public Overflow overflowMethod;
	public Effect effectStyle;
	public Color effectColor = Color.black;
}

public class UIAtlas : Object {}

public class UISprite : UIWidget
{
	public UIAtlas atlas;
	public string spriteName;
}

public class UITexture : UIWidget
{
	public Texture mainTexture;
}

public class UIButton : MonoBehaviour
{
	public static UIButton current;
	public List<EventDelegate> onClick = new List<EventDelegate>();
	public string normalSprite;
	public string hoverSprite;
	public string pressedSprite;

	/// <summary>
	/// The host's click: a button that is not on screen can't be clicked.
	/// </summary>
	public void Click()
	{
		if (!gameObject.activeInHierarchy)
		{
			return;
		}
		UIButton previous = current;
		current = this;
		EventDelegate.Execute(onClick);
		current = previous;
	}
}

public class EventDelegate
{
	public delegate void Callback();

	private readonly Callback callback;

	public EventDelegate(Callback callback)
	{
		this.callback = callback;
	}

	public static void Add(List<EventDelegate> list, Callback callback)
	{
		list.Add(new EventDelegate(callback));
	}

	public static void Execute(List<EventDelegate> list)
	{
		foreach (EventDelegate del in list.ToList())
		{
			del.callback();
		}
	}
}

public static class NGUITools
{
	public static T AddChild<T>(GameObject parent) where T : Component, new()
	{
		GameObject go = new GameObject(typeof(T).Name);
		go.transform.SetParent(parent.transform);
		return go.AddComponent<T>();
	}

	public static void DestroyChildren(Transform t)
	{
		while (t.childCount > 0)
		{
			Object.Destroy(t.GetChild(0).gameObject);
		}
	}
}

/// <summary>
/// The host's view of the screen: every active object with its widgets, one line each.
/// </summary>
public static class UIScreen
{
	public static string Dump()
	{
		StringBuilder sb = new StringBuilder();
		foreach (GameObject root in GameObject.Roots)
		{
			Dump(sb, root.transform, 0);
		}
		return sb.ToString();
	}

	private static void Dump(StringBuilder sb, Transform t, int level)
	{
		if (!t.gameObject.activeSelf)
		{
			return;
		}
		sb.Append(new string(' ', level * 2)).Append(t.name).Append(' ').Append(t.localPosition);
		UILabel label = t.GetComponent<UILabel>();
		if (label != null)
		{
			sb.Append(" \"").Append(label.text.Replace("\n", "\\n")).Append('"');
		}
		UISprite sprite = t.GetComponent<UISprite>();
		if (sprite != null)
		{
			sb.Append(" sprite ").Append(sprite.spriteName);
		}
		UITexture texture = t.GetComponent<UITexture>();
		if (texture != null && texture.mainTexture != null)
		{
			sb.Append(" texture ").Append(texture.mainTexture.name);
		}
		if (t.GetComponent<UIButton>() != null)
		{
			sb.Append(" [button]");
		}
		sb.Append('\n');
		for (int i = 0; i < t.childCount; i++)
		{
			Dump(sb, t.GetChild(i), level + 1);
		}
	}
}

/// <summary>
/// Static helpers for the GUI. Two methods clone a prefab under a parent, keeping the prefab's
/// local position, resetting rotation and taking the parent's layer, and they differ only in scale.
/// A third walks up the transform hierarchy for a component, and the last shortens names for
/// display.
/// </summary>
public class GuiHelpers
{
	/// <summary>
	/// The 0.05 by 0.05 scale on x and y, with z left at 1, shrinks the clone. When parent is null
	/// the clone is returned as Instantiate placed it, with no reparenting and no scale change.
	/// </summary>
	public static UnityEngine.GameObject AddFeedbackAtOwnPosition(UnityEngine.GameObject parent, UnityEngine.GameObject prefab)
	{
		UnityEngine.GameObject instance = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(prefab);
		if (instance != null && parent != null)
		{
			UnityEngine.Transform instanceTransform = instance.transform;
			instanceTransform.parent = parent.transform;
			instanceTransform.localPosition = prefab.transform.localPosition;
			instanceTransform.localRotation = UnityEngine.Quaternion.identity;
			instanceTransform.localScale = new UnityEngine.Vector3(0.05f, 0.05f, 1f);
			instance.layer = parent.layer;
		}
		return instance;
	}

	public static UnityEngine.GameObject AddFullscreenAtOwnPosition(UnityEngine.GameObject parent, UnityEngine.GameObject prefab)
	{
		UnityEngine.GameObject instance = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(prefab);
		if (instance != null && parent != null)
		{
			UnityEngine.Transform instanceTransform = instance.transform;
			instanceTransform.parent = parent.transform;
			instanceTransform.localPosition = prefab.transform.localPosition;
			instanceTransform.localRotation = UnityEngine.Quaternion.identity;
			instanceTransform.localScale = UnityEngine.Vector3.one;
			instance.layer = parent.layer;
		}
		return instance;
	}

	/// <summary>
	/// Checks go itself first, then each ancestor in turn up to the root, and returns the nearest
	/// match or null. A null go returns null at once.
	/// </summary>
	public static T FindInParents<T>(UnityEngine.GameObject go) where T : UnityEngine.Component
	{
		if (go == null)
		{
			return null;
		}
		T component = go.GetComponent<T>();
		if (component == null)
		{
			UnityEngine.Transform current = go.transform.parent;
			while (current != null && component == null)
			{
				component = current.gameObject.GetComponent<T>();
				current = current.parent;
			}
		}
		return component;
	}

	/// <summary>
	/// A name longer than maxLength characters is cut to them and ends in "...", e.g. 12 makes
	/// "TheMightyConqueror" "TheMightyCon..."; null gives an empty text.
	/// </summary>
	public static string TrimPlayerName(string playerName, int maxLength)
	{
		if (string.IsNullOrEmpty(playerName))
		{
			return string.Empty;
		}
		// The result can be three characters longer than maxLength: a limit of 12 gives 15
		// characters.
		return playerName.Length > maxLength ? playerName.Substring(0, maxLength) + "..." : playerName;
	}
}

/*
 * Parses a string share result into an AN_PlusShareResult and hands it to the single attached
 * callback.
 */
using UnityEngine;
using System;

public class AN_PlusShareListener : MonoBehaviour {

	public delegate void PlusShareCallback(AN_PlusShareResult result);

	private static PlusShareCallback shareCallback;
	/// <summary>
	/// No-op default drops results that arrive before any callback is attached.
	/// </summary>
	private PlusShareCallback builderCallback = result => { };

    public void AttachBuilderCallback(PlusShareCallback callback) {
		builderCallback = callback;
	}
	
	void OnPlusShareCallback(string res) {
		// Boolean.Parse accepts only "true" or "false", ignoring case; other text throws
		// FormatException.
		AN_PlusShareResult r = new AN_PlusShareResult(Boolean.Parse(res));
		builderCallback(r);
	}
}

using UnityEngine;

/// <summary>
/// Cloud script.
/// 
/// </summary>
public class Clouds : MonoBehaviour 
{
    /// <summary>
    /// The clouds' texture renderer.
    /// </summary>
    private Renderer rend;

    /// <summary>
    /// The scroll speed.
    /// </summary>
    float scrollSpeed = 0.025f;

    void OnEnable()
    {
        this.rend = GetComponent<Renderer>();

        // The renderer starts disabled, and Update scrolls only while it is enabled.
        this.rend.enabled = false; // for testing

        if (CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("QualitySettings", 1) != 0)
        {
            this.rend.enabled = false;
        }
    }


    /// <summary>
    /// Update this instance.
    /// 
    /// Does scroll.
    /// </summary>
    void Update()
    {
        if (!this.rend.enabled)
            return;

        // Offset grows without bound. At 0.025 per second it moves one full texture repeat every
        // 40 seconds, diagonally toward negative u and v.
        float offset = Time.time * this.scrollSpeed;
        this.rend.material.SetTextureOffset("_MainTex", new Vector2(-offset, -offset));
    }
}

/*
 * Tints a sibling SpriteRenderer with a serialized color on Awake, in edit mode too; skips objects
 * lacking one.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SetDefaultReplaceSpriteColor : MonoBehaviour {

    // fresh green
    [SerializeField] private Color replaceColor = new Color (77 / 255f, 240 / 255f, 0 / 255f);

    void Awake () {
        var sprite = GetComponent<SpriteRenderer>();
        if(sprite) {
            sprite.color = replaceColor;
        }
    }
}

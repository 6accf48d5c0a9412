// Stand-in for I2 Localization's Localize component (I2.Loc): shows its term's text in the UI Text
// (or TextMeshPro text) on its GameObject when enabled and again whenever the language changes.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        [SerializeField]
        string mTerm = string.Empty;

        public string Term
        {
            get { return mTerm; }
            set { mTerm = value ?? string.Empty; if (isActiveAndEnabled) OnLocalize(); }
        }

        void OnEnable()
        {
            OnLocalize();
        }

        internal void OnLocalize()
        {
            if (mTerm.Length == 0) return;
            Text text = GetComponent<Text>();
            if (text != null) { text.text = ScriptLocalization.Get(mTerm); return; }
            TextMeshProUGUI tmpText = GetComponent<TextMeshProUGUI>();
            if (tmpText != null) tmpText.text = ScriptLocalization.Get(mTerm);
        }
    }
}

// Stand-in for DOTween Pro's DOTweenVisualManager (DG.Tweening): in the editor it drives the
// inspector-made tween animations on its GameObject when enabled or disabled. No such animations
// exist here, so it is a plain behaviour that the game switches on and off.
using UnityEngine;

namespace DG.Tweening
{
    public class DOTweenVisualManager : MonoBehaviour { }
}

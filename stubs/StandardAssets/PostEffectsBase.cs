// Stand-in for Unity's Standard Assets image effects (UnityStandardAssets.ImageEffects): the base
// of the camera's post effects, a behaviour that can be switched on and off; there is no rendering.
namespace UnityStandardAssets.ImageEffects
{
    public class PostEffectsBase : UnityEngine.MonoBehaviour { }
}

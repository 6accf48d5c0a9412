// Stand-in for uGUI Animator (UGuiAnimator): only a placeholder. RewardLevel.cs imports this
// namespace but uses none of its members; a C# namespace can't exist without a type, so this one
// holds it.
namespace UGuiAnimator
{
    public static class UGuiAnimatorPlaceholder { }
}

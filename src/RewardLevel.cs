/*
 * Declares a serializable enum of three reward levels, none, half and full, valued zero to two.
 */
using UGuiAnimator;

[System.Serializable]
public enum RewardLevel
{
    none,
    half,
    full,
}

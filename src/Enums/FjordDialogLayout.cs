namespace Enums
{
    public enum FjordDialogLayout
    {
        TapContinue,
        TwoButtons,
    }
}

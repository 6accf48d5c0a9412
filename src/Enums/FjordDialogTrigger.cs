namespace Enums
{
    public enum FjordDialogTrigger
    {
        AppStart,
        Tutorial,
        CloudSave,
        RatingStep1,
        RatingStep2,
        Notification,
        NameChange,
    }
}

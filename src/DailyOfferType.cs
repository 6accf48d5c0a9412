public enum DailyOfferType
{
    InAppProduct,
    IabItem,
    Potion,
    Offerwall,
}

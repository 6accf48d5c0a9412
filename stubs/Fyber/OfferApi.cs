// Stand-in for the Fyber offer wall service (its Offer API: the offers a player can complete in a partner's
// app for a reward): there is no offer wall service here, so a request answers no offers. Tests alone can set
// the offers the next request answers, through TestNextOffers.
using System;
using System.Collections.Generic;

namespace FyberPlugin
{
    public class Offer
    {
        public string Title;
        public string Teaser;
        public string Link;
        public string IconUrl;
        public string OfferId;
        public string AdvertiserId;
        public int Payout;
    }

    public static class OfferApi
    {
        // Test-only: the offers the next Request answers. Used up by that request.
        public static List<Offer> TestNextOffers;

        public static void Request(Action<List<Offer>> answer)
        {
            List<Offer> offers = TestNextOffers ?? new List<Offer>();
            TestNextOffers = null;
            answer(offers);
        }
    }
}

/*
 * Holds one finished offer's reward (type, amount, currency) under a transaction id, and converts
 * it to and from a JSON object with the same field names. Equality and hashing look only at the
 * transaction id, so hashed collections treat records sharing an id as one.
 */
using System;
using UnityEngine;

namespace JalraRia
{
    public class FinishedOfferData
    {
        public string TransactionId;
        public int Amount;
        public string Type;
        public string Currency;

        public FinishedOfferData()
        {

        }

        public FinishedOfferData(string type, int reward, string currency)
        {
            Type = type;
            Amount = reward;
            Currency = currency;
            // The id is game time plus a random value in [0,1) as text, e.g. 12.5 + 0.25 gives
            // "12.75".
            TransactionId = (Time.time + UnityEngine.Random.value).ToString();
        }

        public static FinishedOfferData ParseFinishedOfferData(JSONObject jsonObject)
        {
            FinishedOfferData finishedOfferData = new FinishedOfferData();

            // Missing fields take the given defaults; currency falls back to "none".
            jsonObject.GetField(out finishedOfferData.TransactionId, "transactionId", string.Empty);
            jsonObject.GetField(out finishedOfferData.Amount, "amount", 0);
            jsonObject.GetField(out finishedOfferData.Type, "type", string.Empty);
            jsonObject.GetField(out finishedOfferData.Currency, "currency", "none");

            // A record lacking an id or type yields null, so callers must check for null.
            if (string.IsNullOrEmpty(finishedOfferData.TransactionId) || string.IsNullOrEmpty(finishedOfferData.Type))
            {
                return null;
            }

            return finishedOfferData;
        }

        public JSONObject Save()
        {
            JSONObject finishedOfferData = new JSONObject(JSONObject.Type.OBJECT);

            finishedOfferData.AddField("transactionId", TransactionId);
            finishedOfferData.AddField("amount", Amount);
            finishedOfferData.AddField("type", Type);
            finishedOfferData.AddField("currency", Currency);

            return finishedOfferData;
        }

        public override int GetHashCode()
        {
            // Null and empty ids both hash to 0, avoiding a call on null.
            if(string.IsNullOrEmpty(TransactionId))
            {
                return 0;
            }

            return TransactionId.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            FinishedOfferData finishedOfferData = obj as FinishedOfferData;

            return (finishedOfferData != null) && (finishedOfferData.TransactionId == TransactionId);
        }
    }
}

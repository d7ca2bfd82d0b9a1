// Stand-in for Unity's UnityEngine.Analytics (analytics service): Transaction keeps each call in memory and answers Ok.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok = 0, NotInitialized = 1, AnalyticsDisabled = 2, TooManyItems = 3, SizeLimitReached = 4,
        TooManyRequests = 5, InvalidData = 6, UnsupportedPlatform = 7
    }

    public static class Analytics
    {
        // Test-facing: one sent transaction.
        public class TransactionRecord
        {
            public string productId;
            public decimal amount;
            public string currency;
        }

        // Test-facing: every transaction sent, in order.
        public static readonly List<TransactionRecord> transactions = new List<TransactionRecord>();

        public static AnalyticsResult Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)
        {
            transactions.Add(new TransactionRecord { productId = productId, amount = amount, currency = currency });
            return AnalyticsResult.Ok;
        }
    }
}

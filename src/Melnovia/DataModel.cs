/*
 * Holds a player's runtime state: identity fields, an inventory keyed by item name, logged and
 * server transactions, an untyped save object, and transaction definitions grouped by user bucket.
 * Definitions are looked up in the "Default" bucket. When the player's own bucket is set, differs
 * from "Default" and is loaded, its entries with the same id are used in their place.
 * SetTransactionDefinitions must supply a "Default" bucket before any lookup, because every lookup
 * indexes that bucket directly.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Melnovia
{
    public class IdentData
    {
        public string PushToken;
        public string AuthToken;
        public string UserId;
        public string IdentId;
        public string GameId;
        public string UserBucket;
        public string Platform;
        public string TransactionVersion;
        public long CreationTime;
    }

    public class InventoryItem 
    {
        /// <summary>
        /// Type is left out of JSON, and the Items setter restores it from the dictionary key.
        /// </summary>
        [JsonIgnore]
        public string Type;
        public double LastUpdate;
        public int Amount;
    }

    public class TransactionDefinition
    {
        public string TransactionId;
        /// <summary>
        /// The lookups below select buckets by dictionary key and never read this field.
        /// </summary>
        public string UserBucket = "Default";
        public Dictionary<string, string> Properties = new Dictionary<string, string>();
        public TransactionCost Cost;
        public TransactionResult Result;
        public List<TransactionResult> Results;
        public List<TransactionRandomResult> RandomResults;
        public TransactionChangeOverTime ChangeOverTime;
        public List<string> Tags;

        public class TransactionCost : InventoryItem
        {
            public string Type;
            public int StartAmount;

            /// <summary>
            /// A cost is one unit unless deserialized data sets another amount.
            /// </summary>
            public TransactionCost()
            {
                Amount = 1;
            }
        }

        public class TransactionResult : InventoryItem
        {
            public string Type;
        }

        public class TransactionRandomResultEntry : TransactionResult
        {
            public float NormalizedChance;
            public float Chance;
        }

        public class TransactionRandomResult : TransactionResult
        {
            public Dictionary<string, float> Tags;
            public List<TransactionRandomResultEntry> Chances;
        }

        public class TransactionChangeOverTime
        {
            public int Amount;
            public int Timer;
            public int Min;
            public int Max = int.MaxValue;
        }
    }

    public class Transaction
    {
        public string TransactionId;
        public double Timestamp;
        public long SaveCount;
        public string DefinitionVersion;
        public string Info;
        public int Flags;
        public int Amount = 1;

        public Transaction() { }

        public Transaction(string transactionId, double timestamp, long saveCount, string version, bool buy, bool consume, int amount)
        {
            TransactionId = transactionId;
            Timestamp = timestamp;
            SaveCount = saveCount;
            Amount = amount;
            DefinitionVersion = version;

            // Packs the two booleans as bits, with buy as bit 0 and consume as bit 1. For example,
            // buy=true and consume=false gives 1, and both true gives 1 + 2 = 3.
            Flags = ((buy ? 1 : 0) << 0) + ((consume ? 1 : 0) << 1);
        }

        public override string ToString()
        {
            // Joins the fields with "-". For example, id "gem", amount 2, timestamp 10, save count
            // 5, version "3", flags 1 and a null Info give "gem-2-10-5-3-1-".
            return TransactionId + "-" + Amount + "-" + Timestamp + "-" + SaveCount + "-" + DefinitionVersion + "-" + Flags + "-" + Info;
        }
    }

    public class DataModel
    {
        public IdentData Base;

        private Dictionary<string, InventoryItem> _items;
        /// <summary>
        /// Setting the dictionary writes each key into its item's Type, so each item carries the
        /// key it was set under. The same dictionary instance is stored, and a null value throws
        /// because the setter enumerates it.
        /// </summary>
        public Dictionary<string, InventoryItem> Items
        {
            get { return _items; }
            set
            {
                foreach (KeyValuePair<string, InventoryItem> item in value)
                    item.Value.Type = item.Key;
                _items = value;
            }
        }

        public List<Transaction> LoggedTransactions;
        public List<Transaction> TransactionsFromServer;
        public object Savedata;

        /// <summary>
        /// The outer key is the user bucket name and the inner key is the transaction id.
        /// </summary>
        private Dictionary<string, Dictionary<string, TransactionDefinition>> allAvailableTransactions = new Dictionary<string, Dictionary<string, TransactionDefinition>>();

        public bool TransactionsReady
        {
            // Ready once a "Default" bucket exists; until then the lookups below throw
            // KeyNotFoundException.
            get { return allAvailableTransactions.ContainsKey("Default"); }
        }

        // 캐시 교체 - 로컬 데이터 받아서 교체
        public void SetTransactionDefinitions(Dictionary<string, Dictionary<string, TransactionDefinition>> definitions)
        {
            allAvailableTransactions = definitions;
        }

        // 트랜잭션이 유효한 키값인지
        public bool ContainsTransactionDefinition(string transactionId)
        {
            // Checks only the "Default" bucket, so an id that exists only in the player's bucket
            // reports false.
            return allAvailableTransactions["Default"].ContainsKey(transactionId);
        }

        // 키 값으로 정보 받기
        public TransactionDefinition GetTransactionDefinition(string transactionId)
        {
            // The player's bucket wins only when Base is set, its UserBucket is non-empty and not
            // "Default", that bucket is loaded, and it holds this id. Otherwise the "Default"
            // entry is returned, and an id missing there throws KeyNotFoundException.
            if (Base != null)
                if (!string.IsNullOrEmpty(Base.UserBucket))
                    if (!"Default".Equals(Base.UserBucket))
                        if (allAvailableTransactions.ContainsKey(Base.UserBucket))
                            if (allAvailableTransactions[Base.UserBucket].ContainsKey(transactionId))
                                return allAvailableTransactions[Base.UserBucket][transactionId];
            return allAvailableTransactions["Default"][transactionId];
        }

        /// <summary>
        /// Replaces array entries in place under the same conditions as GetTransactionDefinition.
        /// Only ids already found in "Default" can be swapped, so a definition that exists only in
        /// the user bucket is never added.
        /// </summary>
        private void overrideTransactionsFromUserBucket(TransactionDefinition[] defaultDefinitions)
        {
            if (Base != null)
                if (!string.IsNullOrEmpty(Base.UserBucket))
                    if (!"Default".Equals(Base.UserBucket))
                        if (allAvailableTransactions.ContainsKey(Base.UserBucket))
                        {
                            Dictionary<string, TransactionDefinition> viaBucketDictionary = allAvailableTransactions[Base.UserBucket];
                            for (int i = 0; i < defaultDefinitions.Length; i++)
                            {
                                string tId = defaultDefinitions[i].TransactionId;
                                if (viaBucketDictionary.ContainsKey(tId))
                                    defaultDefinitions[i] = viaBucketDictionary[tId];
                            }
                        }
        }

        public TransactionDefinition[] GetTransactionDefinitionsWithProperty(string property)
        {
            // Definitions with null Properties never match.
            TransactionDefinition[] defaultDefinitions = allAvailableTransactions["Default"].Values.Where((TransactionDefinition e) => { return (e.Properties != null) ? e.Properties.ContainsKey(property) : false; }).ToArray();
            overrideTransactionsFromUserBucket(defaultDefinitions);
            return defaultDefinitions;
        }

        public TransactionDefinition[] GetTransactionDefinitionsWithTag(string tag)
        {
            // List.Contains makes the tag match exact and case-sensitive, and null Tags never
            // match.
            TransactionDefinition[] defaultDefinitions = allAvailableTransactions["Default"].Values.Where((TransactionDefinition e) => { return e.Tags != null ? e.Tags.Contains(tag) : false; }).ToArray();
            overrideTransactionsFromUserBucket(defaultDefinitions);
            return defaultDefinitions;
        }

        public TransactionDefinition[] GetTransactionDefinitionsWithTags(List<string> tags)
        {
            List<TransactionDefinition> resultList = new List<TransactionDefinition>();
            // Results are gathered per tag in the order given, and an empty tag list returns an
            // empty array.
            for (int i = 0; i < tags.Count; i++)
            {
                IEnumerable<TransactionDefinition> results = allAvailableTransactions["Default"].Values.Where((TransactionDefinition e) => 
                {
                    return (e.Tags != null) ? e.Tags.Contains(tags[i]) : false;
                });
                // AddRange enumerates the query at once, so each pass filters with that pass's
                // tag.
                resultList.AddRange(results);
            }

            // A definition matching several tags is added once per tag, and Distinct keeps its
            // first occurrence. It compares by reference because TransactionDefinition does not
            // override equality. For example, tags "a" and "b" with a definition tagged both give
            // two entries, then one.
            TransactionDefinition[] distinctResults = resultList.Distinct().ToArray();
            overrideTransactionsFromUserBucket(distinctResults);
            return distinctResults;
        }
    }


}

/*
 * Reads and writes the local save as one compressed text file with a keyed hash stored beside it,
 * and loads transaction definitions from bundled resources. A save joins the game object,
 * transaction log, inventory and optional identity data as JSON separated by "-=|=-", zips the
 * result and writes it with its hash, first copying the previous pair to ".bak" files. Loading
 * reverses these steps, checks the hash, and on any error retries once from the ".bak" pair before
 * handing a DataModel and inventory to the callback. The public methods start coroutines on this
 * component, except SyncSaveData, which does the same work within the call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

namespace Melnovia
{
    public class LocalDataProvider : MonoBehaviour
    {
        /// <summary>
        /// The same key is used when writing and when checking the ".hash" file, so changing it
        /// makes every existing save fail the hash check.
        /// </summary>
        private const string saveHashKey = "SAVE_HASH_KEY_PLACEHOLDER";

        public void Start()
        {
            
        }

        private string getFullPath(string filename)
        {
            return Path.Combine(Application.persistentDataPath, filename);
        }

        /// <summary>
        /// Runs as a coroutine and yields a frame between reading, hash checking and parsing.
        /// </summary>
        private IEnumerator loadData<DataType>(string filename, Action<string, DataModel, Dictionary<string, InventoryItem>> callback)
        {
            string data = null;
            string hashData = null;
            object model = null;
            List<Transaction> transactions = null;
            Dictionary<string, InventoryItem> inventory = null;
            IdentData identData = null;

            string error = null;
            string fullPath = getFullPath(filename);
            // The hash path is the save path plus ".hash", so for the backup it becomes
            // ".bak.hash", matching what trySaveFile copies.
            string hashPath = getFullPath(filename + ".hash");
            if (File.Exists(fullPath))
            {
                try
                {
                    using (StreamReader fileStream = new StreamReader(fullPath))
                        data = fileStream.ReadToEnd();
                }
                catch (Exception e)
                {
                    // A read failure deletes both the save and its hash, so a broken pair is not
                    // read again.
                    error = "Error loading file: " + e.Message + ":" + filename;
                    Debug.LogWarning(error);
                    if (File.Exists(fullPath))
                        File.Delete(fullPath);
                    if (File.Exists(hashPath))
                        File.Delete(hashPath);
                }
                yield return null;
                // This runs even if the read above failed. A missing hash file makes StreamReader
                // throw here, which also deletes the save.
                try
                {
                    using (StreamReader fileStream = new StreamReader(hashPath))
                        hashData = fileStream.ReadToEnd();
                }
                catch (Exception e)
                {
                    error = "Error loading file: " + e.Message + ":" + filename;
                    Debug.LogWarning(error);
                    if (File.Exists(fullPath))
                        File.Delete(fullPath);
                    if (File.Exists(hashPath))
                        File.Delete(hashPath);
                }
            }

            if (string.IsNullOrEmpty(error) && !string.IsNullOrEmpty(data))
            {
                yield return null;
                string ourHash = SerializationHelper.Hash(data, saveHashKey);
                // A mismatch only sets the error, and unlike read or parse failures it keeps the
                // files.
                if (string.IsNullOrEmpty(ourHash) || !ourHash.Equals(hashData))
                {
                    error = "Error deserializing data: Hash doesn't match:" + filename;
                    Debug.LogWarning(error);
                }
            }

            if (string.IsNullOrEmpty(error))
            {
                yield return null;
                if (!string.IsNullOrEmpty(data))
                {
                    try
                    {
                        string finalString = SerializationHelper.Unzip(data); // 압축 해소 

                        // The parts come in saveData's order: game JSON, transactions, inventory,
                        // then optional identity. Fewer than three parts throws
                        // IndexOutOfRangeException, which the catch below turns into an error and
                        // uses to delete both files.
                        string[] serializedProducts = finalString.Split(new[] { "-=|=-" }, StringSplitOptions.None);

                        string jsonString = serializedProducts[0];
                        string transactionString = serializedProducts[1];
                        string inventoryString = serializedProducts[2];
                        string identString = null;
                        if (serializedProducts.Length > 3)
                            identString = serializedProducts[3];

                        model = JsonConvert.DeserializeObject<DataType>(jsonString);
                        transactions = JsonConvert.DeserializeObject<List<Transaction>>(transactionString);
                        // Items loaded here keep Type unset because it is JSON-ignored, and the
                        // dictionary reaches the callback separately.
                        inventory = JsonConvert.DeserializeObject<Dictionary<string, InventoryItem>>(inventoryString);

                        if (!string.IsNullOrEmpty(identString))
                            identData = JsonConvert.DeserializeObject<IdentData>(identString);
                    }
                    catch (Exception e)
                    {
                        error = "Error deserializing data: " + e.Message + ":" + filename;
                        Debug.LogWarning(error);
                        if (File.Exists(fullPath)) 
                            File.Delete(fullPath);
                        if (File.Exists(hashPath)) 
                            File.Delete(hashPath);
                    }
                }
                else
                {
                    // A missing save file also ends here with no data, so it falls back to the
                    // backup like any other error.
                    error = "Error no data: " + filename;
                    Debug.LogWarning(error);
                }
            }

            // An error on the main file retries once with filename + ".bak". That name ends in
            // "bak", so a second failure stops here. For example, if "save" fails, "save.bak" is
            // tried, and if that also fails the callback gets its error.
            if (!string.IsNullOrEmpty(error) && !filename.EndsWith("bak"))
                yield return loadData<DataType>(filename + ".bak", callback);
            else
            {
                // The callback fires even on error, with null fields for anything that did not
                // load. TransactionsFromServer and Items are not set here.
                DataModel loadedModel = new DataModel();
                loadedModel.Savedata = model;
                loadedModel.LoggedTransactions = transactions;
                loadedModel.Base = identData;
                callback(error, loadedModel, inventory);
            }
        }

        /// <summary>
        /// Returns null on success or the error text on failure.
        /// </summary>
        private string trySaveFile(string filename, string data)
        {
            string err = null;
            string hash = SerializationHelper.Hash(data, saveHashKey);
            string fullPath = getFullPath(filename);
            string hashPath = getFullPath(filename + ".hash");
            
            try
            {
                // The previous save and hash are copied to ".bak" names before being overwritten,
                // which gives loadData a fallback. The copy replaces any older backup.
                if (File.Exists(fullPath)) File.Copy(fullPath, fullPath + ".bak", true);
                if (File.Exists(hashPath)) File.Copy(hashPath, fullPath + ".bak.hash", true);
                using (StreamWriter fileStream = new StreamWriter(fullPath))
                    fileStream.Write(data);
                using (StreamWriter fileStream = new StreamWriter(hashPath))
                    fileStream.Write(hash);
            }
            catch (Exception e)
            {
                err = "Failed saving file: " + e.Message + ", " + filename;
                Debug.LogWarning(err);
                // On failure the partly written current pair is removed and only the backup
                // remains, which loadData then reads.
                if (File.Exists(fullPath)) 
                    File.Delete(fullPath);
                if (File.Exists(hashPath)) 
                    File.Delete(hashPath);
            }
            
            return err;
        }

        private IEnumerator saveData(string filename, object data, List<Transaction> transactions, Dictionary<string, InventoryItem> inventory, IdentData identData, Action<string, string> callback)
        {
            string jsonString = JsonConvert.SerializeObject(data);
            string transactionsJsonString = JsonConvert.SerializeObject(transactions);
            string inventoryJsonString = JsonConvert.SerializeObject(inventory);
            // Yields between serialization steps to spread the work over frames.
            yield return null;
            string finalJsonString = jsonString + "-=|=-" + transactionsJsonString + "-=|=-" + inventoryJsonString;
            if (identData != null)
            {
                string identDataJsonString = JsonConvert.SerializeObject(identData);
                yield return null;
                finalJsonString = finalJsonString + "-=|=-" + identDataJsonString;
            }
            // The file is written only after zipping finishes. The callback gets the write error
            // or null, plus the zipped text that was saved.
            yield return SerializationHelper.Zip(finalJsonString, (string zippedString) =>
            {
                string error = trySaveFile(filename, zippedString);
                callback(error, zippedString);
            });
        }

        private IEnumerator loadTransactionDefinitions(string userBucket, Dictionary<string, Dictionary<string, TransactionDefinition>> allDefinitions)
        {
            // An empty bucket name is skipped, which covers the single empty entry produced by an
            // empty bucket list.
            if (string.IsNullOrEmpty(userBucket))
                yield break;

            string fallbackTransactionDefinitions = Constants.Instance.GetString(Constants.Type.FallbackTransactions);
            string replacement = userBucket;
            // The bucket name replaces "[VERSION]" in the resource path, except that "Default"
            // uses the transactions version number. For example, bucket "B" puts "B" there, and
            // "Default" with version 7 puts "7".
            if (userBucket.Equals("Default")) 
                replacement = Constants.Instance.GetInt(Constants.Type.TransactionsVersion).ToString();
            fallbackTransactionDefinitions = fallbackTransactionDefinitions.Replace("[VERSION]", replacement);

            TextAsset textAsset = Resources.Load<TextAsset>(fallbackTransactionDefinitions);

            // A missing resource leaves the bucket out of allDefinitions, and for "Default" that
            // keeps TransactionsReady false.
            if (textAsset == null)
                yield break;

            string data = textAsset.text;
            yield return null;
            Dictionary<string, TransactionDefinition> model = JsonConvert.DeserializeObject<Dictionary<string, TransactionDefinition>>(data);
            // The bucket is keyed by its name as given, so a UserBucket must match it exactly to
            // be used.
            allDefinitions[userBucket] = model;
        }

        public void LoadData<DataType>(string filename, Action<string, DataModel, Dictionary<string, InventoryItem>> callback)
        {
            StartCoroutine(loadData<DataType>(filename, callback));
        }

        public void SaveData(string filename, object data, List<Transaction> transactions, Dictionary<string, InventoryItem> inventory, IdentData identData, Action<string, string> callback)
        {
            StartCoroutine(saveData(filename, data, transactions, inventory, identData, callback));
        }

        public string SyncSaveData(string filename, object data, List<Transaction> transactions, Dictionary<string, InventoryItem> inventory, IdentData identData)
        {
            string jsonString = JsonConvert.SerializeObject(data);
            string transactionsJsonString = JsonConvert.SerializeObject(transactions);
            string inventoryJsonString = JsonConvert.SerializeObject(inventory);
            string finalJsonString = jsonString + "-=|=-" + transactionsJsonString + "-=|=-" + inventoryJsonString;
            if (identData != null)
            {
                string identDataJsonString = JsonConvert.SerializeObject(identData);
                finalJsonString = finalJsonString + "-=|=-" + identDataJsonString;
            }
            // Same layout as saveData but without yielding, so the file is written before this
            // returns.
            string zippedString = SerializationHelper.SyncZip(finalJsonString);
            return trySaveFile(filename, zippedString);
        }

        public void LoadTransactionDefinitions(Action<Dictionary<string, Dictionary<string, TransactionDefinition>>> callback)
        {
            StartCoroutine(loadAllTransactionDefinitions(callback));
        }

        private IEnumerator loadAllTransactionDefinitions(Action<Dictionary<string, Dictionary<string, TransactionDefinition>>> callback)
        {
            Dictionary<string, Dictionary<string, TransactionDefinition>> allDefinitions = new Dictionary<string, Dictionary<string, TransactionDefinition>>();

            // "Default" loads first. The extra buckets come from a comma-separated constant with
            // each name trimmed, so "A, B" loads "A" and "B".
            yield return loadTransactionDefinitions("Default", allDefinitions);

            // A null list is treated as empty, and splitting "" yields one empty name that
            // loadTransactionDefinitions skips.
            string bucketDefinitionNameString = Constants.Instance.GetString(Constants.Type.AvailableUserBucketDefinitions) ?? string.Empty;
            string[] bucketDefinitionNames = bucketDefinitionNameString.Split(',');
            for (int i = 0; i < bucketDefinitionNames.Length; i++)
            {
                string name = bucketDefinitionNames[i].Trim();
                yield return loadTransactionDefinitions(name, allDefinitions);
            }

            // Receives whatever buckets loaded, possibly none.
            callback(allDefinitions);
        }

        private void deleteFile(string filename)
        {
            string fullPath = getFullPath(filename);
            if(File.Exists(fullPath))
                File.Delete(fullPath);
        }

        /// <summary>
        /// Removes the save, its hash and both backup files, ignoring any that do not exist.
        /// </summary>
        public void DeleteLocalSave(string filename)
        {
            Debug.LogWarning("Deleting local savedata!");
            deleteFile(filename);
            deleteFile(filename + ".hash");
            deleteFile(filename + ".bak");
            deleteFile(filename + ".bak.hash");
        }
    }
}

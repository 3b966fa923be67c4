/*
 * Talks to a remote game API over HTTP from a Unity component. Awake builds a per-game base URL,
 * and Start finds or adds the PlatformManager and DataManager. Save, register and Game Center auth
 * requests then run as coroutines through sendWebRequesAndHandleError, which sets the identity
 * headers, turns failed responses into readable error text, retries some failures once and, on
 * success, merges the server's data model into the DataManager's current data. Saves sent to the
 * server are wrapped with a salted hash, and a save received from the server is applied only when
 * its stored hash matches a fresh hash of its wrapper. Results come back through callbacks, where
 * null or empty means no error.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Collections;
using Newtonsoft.Json;

namespace Melnovia
{
    public class RemoteDataProvider : MonoBehaviour
    {
        /// <summary>
        /// Seconds; setHeader assigns it to UnityWebRequest.timeout, so each attempt, including a
        /// retry, is aborted after 15 seconds.
        /// </summary>
        private const int TIMEOUT = 15;

        /// <summary>
        /// The same salt is used to hash outgoing saves in createSaveTransferObjectString and to
        /// check incoming saves in updateDataModelFromServerresult; if the two differ, downloaded
        /// saves are rejected.
        /// </summary>
        private const string HashSalt = "<HASH_SALT>";

        /// <summary>
        /// Ends with a slash, so request method names such as "save" or "register" can be appended
        /// directly.
        /// </summary>
        private string stageUrl;


        private string gameId;

        /// <summary>
        /// Set to the raw response text when deserialization fails; DoGameCenterAuth reads it in
        /// its callback.
        /// </summary>
        private string lastResult;

        private Uri BASE_URI = new Uri("https://gameapi.example/");

        private PlatformManager platformManager;
        private DataManager dataManager;

        /// <summary>
        /// Empty until a PlatformManager is assigned in Start, and setHeader leaves out the userid
        /// header while it is empty.
        /// </summary>
        private string userId {
            get
            {
                return platformManager!=null ? platformManager.UserId : string.Empty;
            }
        }

        /// <summary>
        /// Like userId, this stays empty without a PlatformManager, and then the gameauthtoken
        /// header is left out.
        /// </summary>
        private string authToken
        {
            get
            {
                return platformManager != null ? platformManager.GameAuthToken : string.Empty;
            }
        }

        /// <summary>
        /// True if either the local constant or the remote user value is set; saveToCloud and
        /// register skip the network entirely when it is false.
        /// </summary>
        public bool UseCloudSave {
            get { return Constants.Instance.GetBool(Constants.Type.UseCloudSave) || Constants.Instance.GetRemoteBool(Constants.Type.UseCloudSave.ToString(), false, true); }
        }

        /// <summary>
        /// Runs before Start, so stageUrl is ready before any request can be sent; a prefix of
        /// "Demo" gives a stageUrl ending in "/demo/".
        /// </summary>
        public void Awake()
        {
            gameId = Constants.Instance.GetString(Constants.Type.GamePrefix);

            string path = "/" + gameId.ToLower();
            stageUrl = new Uri(BASE_URI, path).ToString() + "/";

            Debug.Log("api path " + path);
        }

        // Use this for initialization
        public void Start() {

            // Reuses components already on the same GameObject and adds them only when missing, so
            // the header properties and the CurrentData merge always have a component to use.
            platformManager = GetComponent<PlatformManager>();
            if (platformManager == null)
                platformManager = gameObject.AddComponent<PlatformManager>();
            dataManager = GetComponent<DataManager>();
            if (dataManager == null)
                dataManager = gameObject.AddComponent<DataManager>();
        }

        // Update is called once per frame
        public void Update() { }

        private void setHeader(UnityWebRequest request)
        {
            request.SetRequestHeader("gameid", gameId);
            if(!string.IsNullOrEmpty(userId))
            {
                request.SetRequestHeader("userid", userId);
            }
            if(!string.IsNullOrEmpty(authToken))
            {
                request.SetRequestHeader("gameauthtoken", authToken);
            }
            request.SetRequestHeader("Content-Type", "application/json");
            request.timeout = TIMEOUT;
        }

        // private only the game model that can be connected with the game
        private string updateDataModelFromServerresult(string resultText)
        {
            // only try to get data if returned => online game
            DataModel serverDataModel = null;
            // Only base64 bodies are unzipped and parsed; any other body leaves serverDataModel
            // null, so nothing is merged and the method returns null, which the caller treats as
            // success.
            if (SerializationHelper.IsBase64String(resultText))
            {
                string jsonData = SerializationHelper.Unzip(resultText);
                try
                {
                    serverDataModel = JsonConvert.DeserializeObject<DataModel>(jsonData);
                }
                catch (Exception e)
                {
                    lastResult = resultText;
                    Debug.LogWarning("Received data can't be deserialized as DataModel: " + e.Message);
                }
            }

            // update the base and the deserialized data
            if (serverDataModel != null)
            {
                // Each section replaces the local one as a whole, and only when the server sent
                // it, so sections the server left out keep their local values.
                if (serverDataModel.Base != null)
                    dataManager.CurrentData.Base = serverDataModel.Base;
                if (serverDataModel.LoggedTransactions != null)
                    dataManager.CurrentData.LoggedTransactions = serverDataModel.LoggedTransactions;
                if (serverDataModel.TransactionsFromServer != null)
                    dataManager.CurrentData.TransactionsFromServer = serverDataModel.TransactionsFromServer;
                if (serverDataModel.Items != null)
                    dataManager.CurrentData.Items = serverDataModel.Items;

                if (serverDataModel.Savedata != null)
                {
                    string saveData = serverDataModel.Savedata.ToString();
                    if (!string.IsNullOrEmpty(saveData))
                    {
                        // deserialize to get the meta data
                        var tempTransferObject = JsonConvert.DeserializeObject<SaveTransferObject>(saveData);
                        string wrapper = tempTransferObject.Wrapper;
                        // The wrapper is hashed again with the salt and compared with Meta.Hash;
                        // on a mismatch the save is not applied, a warning is logged and the
                        // method returns null.
                        string hash = SerializationHelper.Hash(wrapper, HashSalt);
                        if (hash.Equals(tempTransferObject.Meta.Hash))
                        {
                            string json = SerializationHelper.Unzip(wrapper);
                            var serializedSaveType = MelnoviaMain.Instance.DeserializeJson(json);

                            // update the time diff
                            double timediff = tempTransferObject.Meta.RealTimediff;
                            // A nonzero RealTimediff moves the unbiased clock to the save's
                            // LastUpdateTime plus that offset; for example, 1000 plus 60 sets the
                            // clock to 1060.
                            if (timediff != 0)
                            {
                                UnbiasedTimeManager.UnbiasedTime.Instance.SetTime(serializedSaveType.LastUpdateTime + timediff);
                            }

                            MelnoviaMain.Instance.OnGameReplacedWithServerBackup(tempTransferObject.Meta, serializedSaveType);
                            // Once the local game has been replaced, this returns Meta.Error or
                            // "SyncError". That text is never empty, so the callback receives a
                            // message even though the server data was applied.
                            return tempTransferObject.Meta.Error ?? "SyncError";
                        }
                        Debug.LogWarning("Wrong save hash from server! " + hash + " vs " + tempTransferObject.Meta.Hash);
                    }
                }
            }
            return null;
        }

        private IEnumerator sendWebRequesAndHandleError(string method, string dataString, string type, Action<string> resultCallback, bool isRetry = false)
		{
			// resultCallback is invoked once for each top-level call: with null or the merge
			// message on success, otherwise with the error text, and a retry passes the callback
			// on instead of calling it.
			string url = stageUrl + method;

			UnityWebRequest request;
            // create the correct request: put includes the data in the body
			if(type.Equals("put"))
			{
				request = UnityWebRequest.Put(url, dataString);
			}
            // post includes the data in the body, too
			else if(type.Equals("post"))
			{
				// The POST is created with UnityWebRequest.Put so that the body is uploaded as raw
				// data, and then its verb is switched to POST.
				request = UnityWebRequest.Put(url, dataString);
                request.method = UnityWebRequest.kHttpVerbPOST;
			}
			else
			{
				Debug.LogError("Unknown request method " + type + ": " + method);
				// Any other type falls back to a GET without the body.
				request = UnityWebRequest.Get(url);
			}
            setHeader(request);

            string errorText = null;
            yield return request.SendWebRequest();
			
			bool shouldRetry = false;
			string resultText = request.downloadHandler != null ? request.downloadHandler.text : string.Empty;

			// for security reasons on awss quotes are removed, reinsert only for string parsing
			if (resultText.StartsWith("\"") && resultText.EndsWith("\""))
			{
				// A body such as "abc" wrapped in quotes becomes abc, so the "null" comparison and
				// the base64 check below see the inner text.
				resultText = resultText.Substring(1, resultText.Length - 2);
			}

			// error handling
			if (request.isNetworkError || request.responseCode > 200 || resultText.Equals("null") || resultText.Contains("errorMessage"))
			{
				// Any status above 200 counts as a failure, as does a body of "null" or one
				// containing "errorMessage". The status codes are checked before the body text, so
				// a 500 whose body says "Task timed out" is reported as a server error.
				errorText = "Code " + request.responseCode + ": ";
				if (request.responseCode == 409)
				{
					errorText += "Savegame integrity violation!";
					Tracking.TrackEvent("Error_409");
				}
				else if (request.responseCode == 403 || resultText.Contains("auth error"))
				{
					errorText += "Authentication failed!";
                    Tracking.TrackEvent("Error_403");
                }
				else if (request.responseCode == 500)
				{
					errorText += "Unhandled server error!";
					// Retries are marked for 500, timeout, CloudFront and unhandled responses;
					// 409, 403 and code 0 are reported without a retry.
					shouldRetry = true;
                    Tracking.TrackEvent("Error_500");
                }
                else if (request.responseCode == 0)
                {
                    errorText += "Local error! Please check your internet connection!";
					// Code 0 means no response was received; such errors are not logged or tracked
					// as exceptions below, and request.error is not appended to them.
					UnbiasedTimeManager.UnbiasedTime.Instance.GetTime();
                    Tracking.TrackEvent("Error_0");
                }
				else if (resultText.Contains("Task timed out"))
				{
					errorText += "Server timed out. Please try again in a few seconds.";
					shouldRetry = true;
                    Tracking.TrackEvent("Error_timeout");
                }
				else if (resultText.Contains("CloudFront"))
				{
					errorText += "CloudFront connection problem. Please try again in a few seconds.";
					shouldRetry = true;
                    Tracking.TrackEvent("Error_cloudfront");
                }
				else
				{
					errorText += "Unhandled response!\n" + resultText;
					shouldRetry = true;
                    Tracking.TrackEvent("Error_unhandled");
                }
                
				// only for real errors
                if(request.responseCode != 0)
                {
                    Debug.LogWarning("Received error response: " + errorText);
                    Tracking.TrackException(method + ": " + errorText, null);
                    errorText += "\n" + request.error;
                }
			}


			if(string.IsNullOrEmpty(errorText))
			{
				// wait for init to finish
				while (dataManager.CurrentData == null)
				{
					// Polls every quarter second until the DataManager has data, because the merge
					// writes directly into CurrentData.
					yield return new WaitForSeconds(0.25f);
				}

				// update the game model
				var errorMessage = updateDataModelFromServerresult(resultText);

				// done with decrypted result
				resultCallback(errorMessage);
			}
			else if (shouldRetry && !isRetry)
			{
				// isRetry is passed as true, so the nested call cannot retry again, which allows
				// at most two attempts per request.
				yield return sendWebRequesAndHandleError(method, dataString, type, resultCallback, true);
			}
			else
			{
				if(string.IsNullOrEmpty(errorText))
				{
					lastResult = resultText;
				}
				// error done
				resultCallback(errorText);
			}
		}

        private string createSaveTransferObjectString(string saveAsZippedString)
        {
            string hash = SerializationHelper.Hash(saveAsZippedString, HashSalt);
            // Only the hash is filled into Meta; Wrapper carries the zipped save exactly as it was
            // given.
            var transferObject = new SaveTransferObject() { Wrapper = saveAsZippedString, Meta = { Hash = hash } };
            return JsonConvert.SerializeObject(transferObject);
        }


        public void SaveToCloud(string saveAsString, Action<string> doneCallback)
        {
            StartCoroutine(saveToCloud(saveAsString, doneCallback));
        }

        private IEnumerator saveToCloud(string saveAsString, Action<string> callback)
        {
			if(UseCloudSave)
			{
	            string transferJson = createSaveTransferObjectString(saveAsString);

	            // SaveJson is inserted as a JSON object, not a string, while the full version is
	            // inserted as a quoted string.
	            string jsonString = "{SaveJson: " + transferJson + ", Version: \"" + Constants.Instance.GetFullVersion() + "\"}";

	            yield return sendWebRequesAndHandleError("save", jsonString, "put", (string error) => { callback(error); });
			}
			else
			{
				callback(null);
			}
        }


        private IEnumerator register(string jsonString, Action<string, string> doneCallback)
        {
			if(UseCloudSave)
			{
	            yield return sendWebRequesAndHandleError("register", jsonString, "post", delegate (string error)
	                {
	                    // call the callback if it is set
	                    if (doneCallback != null)
	                    {
	                        // push notification token and identity to dispatch it to the external services
	                        if (string.IsNullOrEmpty(error))
	                        {
	                            // On success the ids are read from CurrentData.Base, which the
	                            // merge has just replaced whenever the server's response included
	                            // a Base.
	                            string userId = dataManager.CurrentData.Base.UserId;
	                            string authToken = dataManager.CurrentData.Base.AuthToken;

	                            // update it
	                            doneCallback(userId, authToken);
	                        }
	                        else
	                        {
	                            doneCallback(null, null);
	                        }
	                    }
	                }
	            );
			}
			else
			{
				doneCallback(null, null);
			}
		}


        // cloudfront post registration call handler
        public void Register(string deviceId, string identityId, string userBucket, bool updateOnly, Action<string, string> doneCallback)
        {
            // register sends this body as a POST to stageUrl plus "register".
            string jsonString = "{PlatformName: \"" + MelnoviaMain.PlatformName + "\", UserBucket: \"" + userBucket + "\", IdentId: \"" + identityId + "\", PushToken: \"" + deviceId + "\", Version: \"" + Constants.Instance.GetFullVersion() + "\"}";
            StartCoroutine(register(jsonString, doneCallback));
        }


        public IEnumerator DoGameCenterAuth(string gameCenterId, string identityId, string authJson, Action<string, bool> doneCallback)
        {
            // zip the result
            string zippedJson = null;
            // Zip runs as a coroutine and hands back its result through the callback, so
            // zippedJson is set before the request body is built.
            yield return SerializationHelper.Zip(authJson, (res) => { zippedJson = res; });

            string jsonString = "{GameCenterId: \"" + gameCenterId + "\", IdentityId: \"" + identityId + "\", AuthToken: \"" + zippedJson + "\"}";
            yield return sendWebRequesAndHandleError("gamecenterauth", jsonString, "post", delegate (string error)
                {
                    // The second callback argument is true only when no error text came back; in
                    // that case lastResult is unzipped first if it is base64.
                    if(string.IsNullOrEmpty(error) && !string.IsNullOrEmpty(lastResult))
                    {
                        // unzip the error message
                        lastResult = SerializationHelper.IsBase64String(lastResult) ? SerializationHelper.Unzip(lastResult) : lastResult;
                    }
                    doneCallback(lastResult, string.IsNullOrEmpty(error) );
                }, false);
        }
    }
}

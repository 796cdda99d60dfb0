/*
 * Sends analytics reports over HTTP from static calls. Each public method builds a dictionary
 * payload with the app key and a context holding the device identifier, serializes it to JSON
 * through TJJson, and starts a Request coroutine that posts it to the endpoint named after the
 * method. A lazily created MonoBehaviour that persists across scenes hosts those coroutines.
 * SetGameKey should be called before Event, because Event prefixes its text with that key.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace BelviNia.EvviTec.EvroNex
{
    public class TJAnalysis : MonoBehaviour {
        /// <summary>
        /// Host for the coroutines, created on first use of Instance and shared by every static
        /// call.
        /// </summary>
        private static TJAnalysis instance;
        /// <summary>
        /// Set only through SetGameKey and null until then, in which case Event sends the text with
        /// only a bar in front of it.
        /// </summary>
        private static string gameKey;
        
        /// <summary>
        /// Base address, to which each report appends its endpoint name, such as install or event.
        /// </summary>
        const string Url = "http://log.reyun.com/receive/rest/";

        const string reyunKey = "YOUR_REYUN_APP_KEY";

        /// <summary>
        /// Static methods cannot run coroutines, so the getter builds a GameObject carrying this
        /// component and marks it DontDestroyOnLoad so pending requests survive scene changes. The
        /// null test uses Unity's overloaded equality, so a destroyed host is replaced too.
        /// </summary>
        private static TJAnalysis Instance {
            get {
                if (instance == null) {
                    GameObject go = new GameObject(typeof(TJAnalysis).Name);
                    instance = go.AddComponent<TJAnalysis>();
                    DontDestroyOnLoad(go);
                }
                return instance;
            }
        }

        /// <summary>
        /// Same device identifier that every payload also puts under context.deviceid. Only
        /// register, loggedin, event and heartbeat add it as who.
        /// </summary>
        static string Who {
            get {
                return SystemInfo.deviceUniqueIdentifier;
            }
        }

        public static void SetGameKey(string key) {
            gameKey = key;
        }

        /// <summary>
        /// Passing bytes makes WWW send a POST, and the yield waits for the response. Errors are
        /// only logged, with no retry and nothing returned to the caller.
        /// </summary>
        static IEnumerator Request(string api, string data) {
            WWW www = new WWW(Url + api, System.Text.Encoding.UTF8.GetBytes(data));
            yield return www;
            if (!string.IsNullOrEmpty(www.error)) {
                Debug.Log(www.error);
            }
        }

        public static void Install() {
            if (!Instance)
                return;
            // The flag is written before the request goes out, so the install report is sent once
            // per stored preferences even if the send fails. Clearing PlayerPrefs makes it go out
            // again.
            if (PlayerPrefs.GetInt("Install", 0) == 0) {
                PlayerPrefs.SetInt("Install", 1);
                Dictionary<string, object> installInfo = new Dictionary<string, object>();
                Dictionary<string, object> context = new Dictionary<string, object>();
                installInfo["appid"] = reyunKey;
                installInfo["context"] = context;
                context["deviceid"] = SystemInfo.deviceUniqueIdentifier;
                
                Instance.StartCoroutine(Request("install", TJJson.Serialize(installInfo)));
            }
        }

        public static void Startup() {
            if (!Instance)
                return;
            Dictionary<string, object> startInfo = new Dictionary<string, object>();
            Dictionary<string, object> context = new Dictionary<string, object>();
            startInfo["appid"] = reyunKey;
            startInfo["context"] = context;
            context["deviceid"] = SystemInfo.deviceUniqueIdentifier;

            Instance.StartCoroutine(Request("startup", TJJson.Serialize(startInfo)));
        }

        public static void Register() {
            if (!Instance)
                return;
            Dictionary<string, object> registerInfo = new Dictionary<string, object>();
            Dictionary<string, object> context = new Dictionary<string, object>();
            registerInfo["appid"] = reyunKey;
            registerInfo["who"] = Who;
            registerInfo["context"] = context;
            context["deviceid"] = SystemInfo.deviceUniqueIdentifier;

            Instance.StartCoroutine(Request("register", TJJson.Serialize(registerInfo)));
        }

        public static void Loggedin() {
            if (!Instance)
                return;
            Dictionary<string, object> loginInfo = new Dictionary<string, object>();
            Dictionary<string, object> context = new Dictionary<string, object>();
            loginInfo["appid"] = reyunKey;
            loginInfo["who"] = Who;
            loginInfo["context"] = context;
            context["deviceid"] = SystemInfo.deviceUniqueIdentifier;

            Instance.StartCoroutine(Request("loggedin", TJJson.Serialize(loginInfo)));
        }

        public static void Event(string evt) {
            if (!Instance)
                return;
            Debug.Log("TJAnalysis:"+evt);
            Dictionary<string, object> eventInfo = new Dictionary<string, object>();
            Dictionary<string, object> context = new Dictionary<string, object>();
            eventInfo["appid"] = reyunKey;
            eventInfo["who"] = Who;
            // For example, gameKey g1 and evt win produce g1|win.
            eventInfo["what"] = gameKey + "|" + evt;
            eventInfo["context"] = context;
            context["deviceid"] = SystemInfo.deviceUniqueIdentifier;

            Instance.StartCoroutine(Request("event", TJJson.Serialize(eventInfo)));
        }

        public static void Heartbeat() {
            if (!Instance)
                return;
            // Same fields as Register's payload; only the endpoint differs.
            Dictionary<string, object> heartbeatInfo = new Dictionary<string, object>();
            Dictionary<string, object> context = new Dictionary<string, object>();
            heartbeatInfo["appid"] = reyunKey;
            heartbeatInfo["who"] = Who;
            heartbeatInfo["context"] = context;
            context["deviceid"] = SystemInfo.deviceUniqueIdentifier;

            Instance.StartCoroutine(Request("heartbeat", TJJson.Serialize(heartbeatInfo)));
        }
    }
}

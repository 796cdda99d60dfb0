/*
 * Fetches icon and interstitial ad lists from a server, downloads their images, and rotates
 * through the entries whose items report themselves ready for display. It also opens or downloads
 * an entry's target through a native Android helper, takes promo data pushed from native code, and
 * logs each step as a TJAnalysis event. Init must run first: it stores the key, sends the config
 * request and creates the Android objects that AddPackages and the open/download calls use. The
 * config response then triggers both list requests. Each parsed list triggers sequential image
 * downloads that share one texture cache keyed by URL. Callers poll isIconReady or isInsertReady,
 * read the current entry, and advance it with FreshIcon or FreshInsert.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace BelviNia.EvviTec.EvroNex
{
    /// <summary>  
    /// TJMain  
    /// 用于显示广告  
    /// </summary>  
    public class TJMain : MonoBehaviour
    {
        /// <summary>
        /// Each member's ToString() is the literal event label sent to TJAnalysis, so renaming a
        /// member changes the logged event string.
        /// </summary>
        private enum AnalysisEvent
        {
            服务器连接成功, 请求图标数据, 请求插屏数据, 请求数据失败, 解析数据失败,
            展示图标, 展示插屏,
            点击图标, 点击插屏,
            打开图标连接, 打开插屏连接,
            下载图标文件, 下载插屏文件,
            展示推广图标, 点击推广图标
        }
        private const string version = "1.0.1";
        /// <summary>
        /// Init appends the appid and version query to this address. The other two endpoints are
        /// requested without any query.
        /// </summary>
        private const string InitURL = "http://console.adserver.example:8089/api/config/";
        private const string IconURL = "http://console.adserver.example:8089/api/promo/icon/";
        private const string InsertURL = "http://console.adserver.example:8089/api/promo/inters";
        private const string SETUP = "初始化";
        private const string LOGIN = "正在登录";
        private const string SELFINFO = "查询信息";
        private const string REQFAIL = "请求失败";
        private const string UNLOGIN = "需要先登录才能进行其它操作";

        /// <summary>
        /// Set by Init from the id it receives.
        /// </summary>
        private string gameKey = string.Empty;

        /// <summary>
        /// Each list is cleared and rebuilt by AnalysisData whenever a response of its type parses
        /// successfully.
        /// </summary>
        private List<TJDataItem> iconDataList = new List<TJDataItem>();
        private List<TJDataItem> insertDataList = new List<TJDataItem>();

        /// <summary>
        /// Keyed by promoName. The first entry seen for a name is kept, and later ones with the
        /// same name are skipped.
        /// </summary>
        private Dictionary<string, TJPromoDataItem> promoDataDic = new Dictionary<string, TJPromoDataItem>();

        /// <summary>
        /// Shared by icon, interstitial and promo downloads and keyed by image URL. It is emptied
        /// entirely once it holds more than 50 textures.
        /// </summary>
        private Dictionary<string, Texture2D> textureDic = new Dictionary<string, Texture2D>();

        /// <summary>
        /// Gates InquiryInfo. Init sets it to true before the config response arrives.
        /// </summary>
        bool hasLogin = false;

        /// <summary>
        /// Fallback icon list fed to AnalysisData when the icon request fails. It carries every key
        /// AnalysisData reads, and its urlType matches a URLTYPE member, so it parses into one h5
        /// entry.
        /// </summary>
        private const string failIconDefultValue = "[\n{\n\"id\": 17,\n\"title\": \"推啊互动广告\",\n\"enable\": \"on\",\n\"appTitle\": \"推啊互动广告\",\n\"appDescription\": \"推啊互动广告\",\n\"appCtatext\": \"推啊互动广告\",\n\"clickUrl\": \"https://engine.lvehaisen.com/index/activity?appKey=YOUR_APP_KEY&adslotId=YOUR_ADSLOT_ID\",\n\"iconPicUrl\": \"http://image.adserver.example/0e32a5d64dae4ce39d7b2e62cabc7fcf.png\",\n\"portraitPicUrl\": \"\",\n\"landscapePicUrl\": \"\",\n\"videoUrl\": \"\",\n\"urlType\": \"h5\",\n\"packages\": \"\"\n}\n]";


        /// <summary>
        /// These index into iconReadyList/insertReadyList, not into the data lists.
        /// </summary>
        private int iconShowIndex = 0;
        private int insertShowIndex = 0;

        /// <summary>
        /// Positions in iconDataList/insertDataList of the entries that reported ready at the last
        /// isIconReady/isInsertReady scan.
        /// </summary>
        private List<int> iconReadyList = new List<int>();
        private List<int> insertReadyList = new List<int>();

        /// <summary>
        /// Wraps to 0 on overflow. With 3 ready icons, setting 3 stores 0, and with no ready icons
        /// any value stores 0.
        /// </summary>
        private int IconShowIndex
        {
            set
            {
                if (value >= iconReadyList.Count)
                {
                    value = 0;
                }
                iconShowIndex = value;
            }
            get { return iconShowIndex; }
        }

        private int InsertShowIndex
        {
            set
            {
                if (value >= insertReadyList.Count)
                {
                    value = 0;
                }
                insertShowIndex = value;
            }

            get { return insertShowIndex; }
        }


        /// <summary>
        /// Lazily creates a GameObject named after the class, adds this component and keeps it
        /// across scene loads. That object's name is also the target name handed to native code in
        /// Init.
        /// </summary>
        public static TJMain Instance
        {
            get
            {
                if (instance == null)
                {
                    GameObject obj = new GameObject(typeof(TJMain).Name);
                    instance = obj.AddComponent<TJMain>();//组件挂载在一个单独物体上  
                    DontDestroyOnLoad(obj);
                }
                return instance;
            }
        }

        private static TJMain instance;

        /// <summary>
        /// Native helper behind openUrl, downloadFile and addPackages. It is null until Init runs.
        /// </summary>
        private AndroidJavaObject tool;
        private AndroidJavaObject promos;

        /// <summary>
        /// GetType() puts the runtime type name in the prefix, so a subclass logs under its own
        /// name.
        /// </summary>
        protected virtual void TJLog(string log)
        {
            UnityEngine.Debug.Log("TJGP---" + GetType().ToString() + ": " + log);
        }

        #region 初始化
        /// <summary>
        /// The config request coroutine only resumes after Init returns, so tool is already
        /// assigned when LoginCallBack's requests later reach AddPackages.
        /// </summary>
        public void Init(string id)
        {
            TJLog("正在登录:" + id);
            gameKey = id;
            hasLogin = true;
            SendReq(InitURL + string.Format("?appid={0}&version={1}", id, version), LoginCallBack);
            TJAnalysis.SetGameKey(id);
            TJAnalysis.Install();
            TJAnalysis.Startup();
            TJAnalysis.Register();
            TJAnalysis.Loggedin();

            tool = new AndroidJavaObject("com.tjad.Main");
            // Passes the GameObject name used by Instance and this class's method name, so native
            // code can address OnADEvent by name.
            tool.Call("setCallBack", typeof(TJMain).Name, "OnADEvent");
            promos = new AndroidJavaObject("com.location.Main");
            promos.CallStatic("init", id);
        }

        /// <summary>
        /// Forwards the native string unchanged as an analytics event.
        /// </summary>
        public void OnADEvent(string param)
        {
            TJAnalysis.Event(param);
        }
        /// <summary>
        /// Expects a JSON array of promo objects. Parsing and image loading run as a coroutine on
        /// this component.
        /// </summary>
        public void OnPromoEvent(string param)
        {
            StartCoroutine(AnalysisPromoData(param));
        }

        /// <summary>
        /// The response body is not read. Any successful config response starts both list requests.
        /// </summary>
        void LoginCallBack(string data)
        {
            hasLogin = true;
            TJAnalysis.Event(AnalysisEvent.服务器连接成功.ToString());
            InquiryInfo(ADTYPE.icon);
            InquiryInfo(ADTYPE.insert);
        }

        public void FreshAdData(ADTYPE adtype)
        {
            InquiryInfo(adtype);
        }

        /// <summary>
        /// Sends the typed request, whose result goes to AnalysisData. When hasLogin is false,
        /// nothing is sent and SELFINFO is only logged.
        /// </summary>
        void InquiryInfo(ADTYPE adtype)
        {
            TJLog(SELFINFO);
            if (hasLogin)
            {
                if (adtype == ADTYPE.icon)
                {
                    TJAnalysis.Event(AnalysisEvent.请求图标数据.ToString());
                    SendReq(IconURL, adtype, AnalysisData);
                }
                else if (adtype == ADTYPE.insert)
                {
                    TJAnalysis.Event(AnalysisEvent.请求插屏数据.ToString());
                    SendReq(InsertURL, adtype, AnalysisData);
                }
            }
            else
                TJLog(SELFINFO);
        }


        #region 请求数据
        /// <summary>
        /// Rescans the whole list on every call and then re-applies the index through the property,
        /// so a shrunken ready list cannot leave the index out of range.
        /// </summary>
        public bool isIconReady()
        {
            iconReadyList.Clear();
            for (int i = 0; i < iconDataList.Count; i++)
            {
                if (iconDataList[i].isIconReady)
                {
                    iconReadyList.Add(i);
                }
            }
            IconShowIndex = iconShowIndex;
            return iconReadyList.Count > 0;
        }

        /// <summary>
        /// Only the portrait readiness flag is checked; landscape data is not considered.
        /// </summary>
        public bool isInsertReady()
        {
            insertReadyList.Clear();
            for (int i = 0; i < insertDataList.Count; i++)
            {
                if (insertDataList[i].isInsertReady_portrait)
                {
                    insertReadyList.Add(i);
                }
            }
            InsertShowIndex = insertShowIndex;
            return insertReadyList.Count > 0;
        }

        /// <summary>
        /// Calls isIconReady first, so the ready list is fresh. It returns the entry at the
        /// rotation position, or null when nothing is ready.
        /// </summary>
        public TJDataItem GetIconData()
        {
            if (isIconReady())
            {
                return iconDataList[iconReadyList[IconShowIndex]];
            }
            else
            {
                return null;
            }
        }

        public TJDataItem GetInsertData()
        {
            if (isInsertReady())
            {
                return insertDataList[insertReadyList[InsertShowIndex]];
            }
            else
            {
                return null;
            }
        }

        #endregion

        #region  统计数据


        /// <summary>
        /// Logs "ID:&lt;id&gt;|&lt;title&gt;|&lt;event&gt;" for the entry GetIconData returns at
        /// this moment.
        /// </summary>
        public void ShowIconEvent()
        {
            TJDataItem item = GetIconData();
            TJAnalysis.Event("ID:" + item.id + "|"
                + item.title + "|"
                + AnalysisEvent.展示图标.ToString());
        }

        public void ShowInsertEvent()
        {
            TJDataItem item = GetInsertData();
            TJAnalysis.Event("ID:" + item.id + "|"
                + item.title + "|"
                + AnalysisEvent.展示插屏.ToString());
        }
        #endregion

        #region 数据操作
        /// <summary>
        /// Reflects the last readiness scan; it does not rescan.
        /// </summary>
        public int GetIconCount()
        {
            return iconReadyList.Count;
        }

        public int GetInsertCount()
        {
            return insertReadyList.Count;
        }

        /// <summary>
        /// Steps through the rotation via the wrapping setter. With 2 ready icons and index 1, the
        /// index becomes 2 and then wraps to 0.
        /// </summary>
        public void FreshIcon()
        {
            IconShowIndex++;
        }
        public void FreshInsert()
        {
            InsertShowIndex++;
        }
        #endregion
        #endregion

        #region  打开URL
        /// <summary>
        /// Resolves the current rotation entry, logs the click, then acts on urlType. h5 opens
        /// clickUrl through the native helper, app downloads it, and any other type only logs the
        /// click.
        /// </summary>
        public void OpenIconUrl()
        {
            TJDataItem item = GetIconData();
            TJAnalysis.Event("ID:" + item.id + "|"
                + item.title + "|"
                + AnalysisEvent.点击图标.ToString());

            if (item.urlType == URLTYPE.h5)
            {
                TJAnalysis.Event("ID:" + item.id + "|"
                + item.title + "|"
                + AnalysisEvent.打开图标连接.ToString());
                tool.Call("openUrl", item.id, item.title, item.clickUrl);
            }
            else if (item.urlType == URLTYPE.app)
            {
                TJAnalysis.Event("ID:" + item.id + "|"
                + item.title + "|"
                + AnalysisEvent.下载图标文件.ToString());
                tool.Call("downloadFile", item.id, item.title, item.clickUrl);
            }
        }

        /// <summary>
        /// Same flow as the parameterless version, but for a caller-supplied entry instead of the
        /// current rotation entry.
        /// </summary>
        public void OpenIconUrl(TJDataItem item)
        {
            TJAnalysis.Event("ID:" + item.id + "|"
                + item.title + "|"
                + AnalysisEvent.点击图标.ToString());

            if (item.urlType == URLTYPE.h5)
            {
                TJAnalysis.Event("ID:" + item.id + "|"
                + item.title + "|"
                + AnalysisEvent.打开图标连接.ToString());
                tool.Call("openUrl", item.id, item.title, item.clickUrl);
            }
            else if (item.urlType == URLTYPE.app)
            {
                TJAnalysis.Event("ID:" + item.id + "|"
                + item.title + "|"
                + AnalysisEvent.下载图标文件.ToString());
                tool.Call("downloadFile", item.id, item.title, item.clickUrl);
            }
        }

        /// <summary>
        /// Its click event carries only the title and the label, without the "ID:" prefix used
        /// elsewhere.
        /// </summary>
        public void OpenInsertUrl()
        {
            TJDataItem item = GetInsertData();
            TJAnalysis.Event(item.title + "|" + AnalysisEvent.点击插屏.ToString());
            if (item.urlType == URLTYPE.h5)
            {
                TJAnalysis.Event("ID:" + item.id + "|"
                + item.title + "|"
                + AnalysisEvent.打开插屏连接.ToString());
                tool.Call("openUrl", item.id, item.title, item.clickUrl);
            }
            else if (item.urlType == URLTYPE.app)
            {
                TJAnalysis.Event("ID:" + item.id + "|"
                + item.title + "|"
                + AnalysisEvent.下载插屏文件.ToString());
                tool.Call("downloadFile", item.id, item.title, item.clickUrl);
            }
        }


        /// <summary>
        /// Same flow as OpenInsertUrl for a caller-supplied entry, with the ID prefixed to the
        /// click event.
        /// </summary>
        public void OpenInsertUrl(TJDataItem item)
        {
            TJAnalysis.Event("ID:" + item.id + "|"
                + item.title + "|"
                + AnalysisEvent.点击插屏.ToString());

            if (item.urlType == URLTYPE.h5)
            {
                TJAnalysis.Event("ID:" + item.id + "|"
                + item.title + "|"
                + AnalysisEvent.打开插屏连接.ToString());
                tool.Call("openUrl", item.id, item.title, item.clickUrl);
            }
            else if (item.urlType == URLTYPE.app)
            {
                TJAnalysis.Event("ID:" + item.id + "|"
                + item.title + "|"
                + AnalysisEvent.下载插屏文件.ToString());
                tool.Call("downloadFile", item.id, item.title, item.clickUrl);
            }
        }

        /// <summary>
        /// Opens an arbitrary URL through the native helper, passing id "-1" and a fixed
        /// placeholder title.
        /// </summary>
        public void OpenUrl(string url)
        {
            tool.Call("openUrl", "-1", "无内容", url);

        }
        #endregion

        #region 网络请求
        /// <summary>
        /// Both overloads run the request as a coroutine on this component, so they need an active
        /// GameObject.
        /// </summary>
        private void SendReq(string mUrl, ADTYPE adtype, Action<string, ADTYPE> act = null)
        {
            StartCoroutine(ReqData(mUrl, adtype, act));
        }

        private void SendReq(string mUrl, Action<string> act = null)
        {
            StartCoroutine(ReqData(mUrl, act));
        }

        /// <summary>
        /// Yields the WWW until it finishes, then passes the body to act on success. On error it
        /// logs an analytics event and does not call act.
        /// </summary>
        private IEnumerator ReqData(string mUrl, Action<string> act = null)
        {
            WWW req = new WWW(mUrl);
            TJLog("请求地址:" + mUrl);
            while (!req.isDone)
            {
                yield return req;
                if (req.error == null)
                {
                    TJLog("获取内容:" + req.text);
                    act(req.text);
                }
                else
                {
                    TJAnalysis.Event(AnalysisEvent.请求数据失败.ToString() + ": " + req.error);
                    TJLog("请求失败: " + req.error);
                }
            }
        }

        /// <summary>
        /// Same as the single-argument version, but it passes adtype through to the callback.
        /// </summary>
        private IEnumerator ReqData(string mUrl, ADTYPE adtype, Action<string, ADTYPE> act = null)
        {
            WWW req = new WWW(mUrl);
            TJLog("请求地址:" + mUrl);
            while (!req.isDone)
            {
                yield return req;
                if (req.error == null)
                {
                    TJLog("获取内容:" + req.text);
                    act(req.text, adtype);
                }
                else
                {
                    TJAnalysis.Event(AnalysisEvent.请求数据失败.ToString() + ": " + req.error);
                    TJLog("请求失败: " + req.error);
                    // A failed icon request still feeds the built-in fallback list to the
                    // callback. A failed interstitial request leaves its list untouched.
                    if (adtype == ADTYPE.icon)
                    {
                        TJLog("重新赋值: " + failIconDefultValue);
                        act(failIconDefultValue, adtype);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Turns a JSON array into TJDataItems, replaces the list for adtype, registers each item's
        /// packages natively, and then starts image downloads.
        /// </summary>
        void AnalysisData(string data, ADTYPE adtype)
        {
            List<Dictionary<string, object>> resultList = new List<Dictionary<string, object>>();
            try
            {
                // If the top level is not an array, jsonlist is null and the Count access throws,
                // which the catch below treats as a parse failure.
                List<object> jsonlist = TJJson.Deserialize(data) as List<object>;
                for (int i = 0; i < jsonlist.Count; i++)
                {
                    Dictionary<string, object> dict = jsonlist[i] as Dictionary<string, object>;
                    resultList.Add(dict);
                }

            }
            catch (Exception e)
            {
                TJAnalysis.Event(AnalysisEvent.解析数据失败.ToString() + ": " + e.Message);
                TJLog("解析失败");
                // Returning before the Clear keeps the previous list intact when parsing fails.
                return;
            }
            TJLog("解析成功:" + resultList.Count);
            if (adtype == ADTYPE.icon)
            {
                iconDataList.Clear();
            }
            else if (adtype == ADTYPE.insert)
            {
                insertDataList.Clear();
            }



            for (int i = 0; i < resultList.Count; i++)
            {

                TJDataItem item = new TJDataItem();
                // These reads lie outside the try, so an entry lacking any of these keys throws
                // here. The list then holds only the entries built before it.
                item.id = resultList[i]["id"].ToString();
                item.title = resultList[i]["title"].ToString();
                // Only the exact string "on" yields true.
                item.enable = resultList[i]["enable"].ToString().Equals("on");
                item.appTitle = resultList[i]["appTitle"].ToString();
                item.appDescription = resultList[i]["appDescription"].ToString();
                item.appCtatext = resultList[i]["appCtatext"].ToString();
                item.clickUrl = resultList[i]["clickUrl"].ToString();
                item.iconUrl = resultList[i]["iconPicUrl"].ToString();
                item.insertUrl_portrait = resultList[i]["portraitPicUrl"].ToString();
                item.insertUrl_landscape = resultList[i]["landscapePicUrl"].ToString();
                item.videoUrl = resultList[i]["videoUrl"].ToString();
                item.packages = resultList[i]["packages"].ToString();

                // Enum.Parse is case-sensitive, so urlType must match a URLTYPE member name
                // exactly, or an ArgumentException is thrown.
                item.urlType = (URLTYPE)System.Enum.Parse(typeof(URLTYPE), resultList[i]["urlType"].ToString());

                // Called once per parsed item, before it is added to the list.
                AddPackages(item.id, item.title, item.packages);

                if (adtype == ADTYPE.icon)
                {
                    iconDataList.Add(item);
                }
                else if (adtype == ADTYPE.insert)
                {
                    insertDataList.Add(item);
                }
            }
            // Started only after the whole list is rebuilt, so GetImage's indexes refer to this
            // list.
            StartCoroutine(ReqImage(adtype));
        }

        void AddPackages(string id, string title, string packages)
        {
            tool.Call("addPackages", id, title, packages);
        }


        #region 获取数据
        /// <summary>
        /// Downloads one image at a time; each nested coroutine finishes before the next index
        /// starts.
        /// </summary>
        private IEnumerator ReqImage(ADTYPE adtype)
        {
            if (adtype == ADTYPE.icon)
            {
                for (int i = 0; i < iconDataList.Count; i++)
                {
                    yield return StartCoroutine(GetImage(i, adtype));
                }
            }
            else if (adtype == ADTYPE.insert)
            {
                for (int i = 0; i < insertDataList.Count; i++)
                {
                    yield return StartCoroutine(GetImage(i, adtype));
                }
            }
        }

        /// <summary>
        /// Icons use iconUrl and interstitials use the portrait URL. The texture is attached to the
        /// entry at index in the current list.
        /// </summary>
        private IEnumerator GetImage(int index, ADTYPE adtype)
        {
            string mUrl = "";
            if (adtype == ADTYPE.icon)
            {
                mUrl = iconDataList[index].iconUrl;
            }
            else if (adtype == ADTYPE.insert)
            {
                mUrl = insertDataList[index].insertUrl_portrait;
            }

            // A cached texture for the same URL is reused without a new request.
            if (textureDic.ContainsKey(mUrl))
            {
                TJLog("已存在图片:" + mUrl);
                if (adtype == ADTYPE.icon)
                {
                    iconDataList[index].iconTexture2D = textureDic[mUrl];
                }
                else if (adtype == ADTYPE.insert)
                {
                    insertDataList[index].insertTexture2D_portrait = textureDic[mUrl];
                }
                yield break;
            }

            WWW req = new WWW(mUrl);
            TJLog("请求地址:" + mUrl);
            while (!req.isDone)
            {
                yield return req;
                if (req.error == null)
                {
                    Texture2D texture = req.texture;
                    if (adtype == ADTYPE.icon)
                    {
                        iconDataList[index].iconTexture2D = texture;
                    }
                    else if (adtype == ADTYPE.insert)
                    {
                        insertDataList[index].insertTexture2D_portrait = texture;
                    }
                    // Two entries with the same URL downloaded before either is cached both
                    // request it; the cache keeps the first texture added.
                    if (!textureDic.ContainsKey(mUrl))
                        textureDic.Add(mUrl, texture);
                    // Adding a 51st URL makes the count 51 and clears all of them, including the
                    // one just added. Items keep their own texture references.
                    if (textureDic.Count > 50)//limit 50
                    {
                        textureDic.Clear();
                    }
                }
                else
                {
                    TJLog("请求失败: " + req.error);
                }
            }
        }
        #endregion

        #region 推广广告
        /// <summary>
        /// Returns true only when the key exists and its item reports ready. A missing or not-ready
        /// key logs an error and returns false.
        /// </summary>
        public bool isPromoReady(string key)
        {
            if (promoDataDic.ContainsKey(key))
            {
                if (promoDataDic[key].isPromoReady)
                {
                    return true;
                }
                else
                {
                    Debug.LogError("Key:" + key + " 没有准备好");
                    return false;
                }
            }
            else
            {
                Debug.LogError("不包含Key:" + key);
                return false;
            }
        }

        /// <summary>
        /// Same checks as isPromoReady. It returns the item only when ready, and null otherwise.
        /// </summary>
        public TJPromoDataItem GetPromoData(string key)
        {
            if (promoDataDic.ContainsKey(key))
            {
                if (promoDataDic[key].isPromoReady)
                {
                    return promoDataDic[key];
                }
                else
                {
                    Debug.LogError("Key:" + key + " 没有准备好");
                    return null;
                }
            }
            else
            {
                Debug.LogError("不包含Key:" + key);
                return null;
            }
        }

        /// <summary>
        /// Requires only that the key exists, not that it is ready.
        /// </summary>
        public void ShowPromoEvent(string key)
        {
            if (promoDataDic.ContainsKey(key))
            {
                TJAnalysis.Event("ID:" + promoDataDic[key].id + "|"
                + promoDataDic[key].promoName + "|"
                + AnalysisEvent.展示推广图标.ToString());
            }
            else
            {
                Debug.LogError("不包含Key:" + key);
            }

        }

        public void ClickPromoEvent(string key)
        {
            if (promoDataDic.ContainsKey(key))
            {
                TJAnalysis.Event("ID:" + promoDataDic[key].id + "|"
                + promoDataDic[key].promoName + "|"
                + AnalysisEvent.点击推广图标.ToString());
            }
            else
            {
                Debug.LogError("不包含Key:" + key);
            }

        }


        /// <summary>
        /// Parses the array, adds one entry per new promoName, and loads that promo's images in
        /// order before moving to the next promo.
        /// </summary>
        private IEnumerator AnalysisPromoData(string data)
        {
            List<Dictionary<string, object>> resultList = new List<Dictionary<string, object>>();
            try
            {
                List<object> jsonlist = TJJson.Deserialize(data) as List<object>;
                for (int i = 0; i < jsonlist.Count; i++)
                {
                    Dictionary<string, object> dict = jsonlist[i] as Dictionary<string, object>;
                    resultList.Add(dict);
                }
            }
            catch (Exception e)
            {
                // A parse failure here is reported under the request-failed label, not the
                // parse-failed one.
                TJAnalysis.Event(AnalysisEvent.请求数据失败.ToString() + ": " + e.Message);
                TJLog("AnalysisPromoData 解析失败:" + e.Message);
                yield break;
            }
            TJLog("AnalysisPromoData 解析成功:" + resultList.Count);

            for (int i = 0; i < resultList.Count; i++)
            {
                string promoName = resultList[i]["promoName"].ToString();
                if (promoDataDic.ContainsKey(promoName))
                {
                    continue;
                }
                TJPromoDataItem item = new TJPromoDataItem();
                item.promoName = promoName;
                // Links come as one string separated by ';'. "a;b" gives two image URLs, and an
                // empty string gives one empty URL.
                item.promoImgLinks = resultList[i]["promoImgLinks"].ToString().Split(';');
                item.promoLink = resultList[i]["promoLink"].ToString();
                item.promoState = resultList[i]["promoState"].ToString().Equals("on");
                // The entry is added before its images load, so lookups can find it while its
                // textures are still arriving.
                promoDataDic.Add(promoName, item);
                for (int j = 0; j < item.promoImgLinks.Length; j++)
                {
                    yield return StartCoroutine(GetPromoImage(promoName, j));
                }
            }
        }

        /// <summary>
        /// Appends the texture for one link to the promo's list, reusing the shared cache and
        /// skipping a texture object the list already holds.
        /// </summary>
        private IEnumerator GetPromoImage(string promoName, int index)
        {
            string mUrl = promoDataDic[promoName].promoImgLinks[index];

            if (textureDic.ContainsKey(mUrl))
            {
                TJLog("已存在图片了:" + mUrl);
                if (!promoDataDic[promoName].texture2DList.Contains(textureDic[mUrl]))
                    promoDataDic[promoName].texture2DList.Add(textureDic[mUrl]);
                yield break;
            }

            WWW req = new WWW(mUrl);
            TJLog("GetPromoImage 请求地址:" + mUrl);
            while (!req.isDone)
            {
                yield return req;
                if (req.error == null)
                {
                    Texture2D texture = req.texture;
                    if (!promoDataDic[promoName].texture2DList.Contains(texture))
                        promoDataDic[promoName].texture2DList.Add(texture);
                    if (!textureDic.ContainsKey(mUrl))
                        textureDic.Add(mUrl, texture);
                    if (textureDic.Count > 50)//limit 50
                    {
                        textureDic.Clear();
                    }
                }
                else
                {
                    TJLog("请求失败: " + req.error);
                }
            }
        }

        #endregion
    }
}

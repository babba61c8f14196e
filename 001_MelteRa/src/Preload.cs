/*
 * Keeps locally stored preload ads in step with the server. Start requests a signed header list,
 * and the reply is split into entries that each carry an ad id and an update time. These are
 * compared with the list kept in StorageUtil, and a body request is sent for each id that is new
 * or whose time changed. Each body that arrives is stored, its id is struck from the pending list,
 * the server's entry replaces the local one, and the whole list is saved. IsPreloadFinished turns
 * true once every requested body has arrived.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Windows;

namespace MelteRa
{
    class Preload
    {
        string AdUnitId;
        string DeviceId;
        string Key = "YOUR_PRELOAD_SIGNING_KEY";
        
        private List<PreloadAdInfo> mServerInfoList;//服务端信息
        /// <summary>
        /// Ids whose bodies were requested and have not yet arrived; null until the header reply
        /// has been handled.
        /// </summary>
        private List<string> mUpdateIdList;//待更新id
        private List<PreloadAdInfo> mLocalInfoList;//本地信息

        internal bool IsPreloadFinished
        {
            get
            {
                // False before the header reply is processed; true right after it when nothing
                // needed updating.
                if (mUpdateIdList != null && mUpdateIdList.Count == 0)
                {
                    return true;
                }
                return false;
            }
        }

        public Preload(string adUnitId,string deviceId)
        {
            AdUnitId = adUnitId;
            DeviceId = deviceId;            
        }

        internal void Start()
        {
            
            CheckUpdate();
        }        

        #region 检查更新

        private void CheckUpdate()
        {
            GetServerInfo getInfo = new GetServerInfo();
            getInfo.GetInfoFinishEvent += new EventHandler(checkUpdate_GetInfoFinishEvent);
            string url = FormatCheckPreloadUpdateUrl();
            getInfo.GetInfoFromUrl(url);            
        }

        private string FormatCheckPreloadUpdateUrl()
        {
            string postStr = "get=head&ver=1.0" +
                           "&adunit=" + AdUnitId +
                           "&client=3" +
                           "&uuid=" + DeviceId +
                           "&ghver=" + ConstantStr.GH_SDK_Version +
                           "&check=sha1";

            // token is the lowercase hex SHA-1 of this query string followed by Key, appended as
            // the last parameter.
            string token = Sha1Cryp(postStr + Key,Key);
            string url = ConstantStr.GH_PreLoad_Url + postStr + "&token=" + token;

            return url;
        }

        /// <summary>
        /// Only strText is hashed, as UTF-8, and callers append the key to the text themselves. The
        /// 20-byte digest becomes 40 lowercase hex characters.
        /// </summary>
        public string Sha1Cryp(string strText, string strKey)
        {
            SHA1 CryptManager = new SHA1Managed();
            byte[] inputData = CryptManager.ComputeHash(Encoding.UTF8.GetBytes(strText));
            string result = ConvertByteToString(inputData);
            return result.ToLower();
        }

        private string ConvertByteToString(byte[] inputData)
        {
            StringBuilder result = new StringBuilder(inputData.Length * 2);
            foreach (byte b in inputData)
            {
                // Two uppercase hex digits per byte, e.g. 10 becomes "0A".
                result.Append(b.ToString("X2"));
            }

            return result.ToString();
        }

        /// <summary>
        /// 获取部分大小，用于检查是那些预加载广告需要更新
        /// </summary>
        private void checkUpdate_GetInfoFinishEvent(Object sender, EventArgs e)
        {
            // sender is the reply text; an error reply is non-empty too and goes through the same
            // parsing, where pieces without an ad id are dropped.
            string str = sender.ToString();
            if (string.IsNullOrEmpty(str)) return;
            mServerInfoList = GetInfoListFromJason(str);
            mLocalInfoList = GetLocalPreloadAdInfoList();
            List<string> list = GetAdListNeedUpdate(mServerInfoList, mLocalInfoList);
            UpdateAdBody(list);
        }

        /// <summary>
        /// 获取本地预加载广告信息列表
        /// </summary>
        private static List<PreloadAdInfo> GetLocalPreloadAdInfoList()
        {
            string str = StorageUtil.GetLocalPreloadAdInfoStr();
            List<PreloadAdInfo> list = GetInfoListFromJason(str);

            try
            {
                // More than 50 stored entries clears the stored data for all their ids and returns
                // an empty list, so every ad the server lists is fetched again.
                if (list != null && list.Count > 50)
                {
                    List<string> idList = new List<string>();
                    list.ForEach(item => { idList.Add(item.Adid); });
                    StorageUtil.ClearLocalPreloadAdInfo(idList);
                    list.Clear();
                }
            }
            catch (Exception ex)
            {
                ServerOperationControler.SendErrorInfo(ex);
            }

            return list;
        }

        private List<string> GetAdListNeedUpdate(List<PreloadAdInfo> serverInfoList, List<PreloadAdInfo> localInfoList)
        {
            Dictionary<string, string> dic = GetLocalInfoDic(localInfoList);
            List<string> list = new List<string>();

            // New ids are always fetched; known ids are fetched only when IsUpdate sees a
            // different time.
            foreach (PreloadAdInfo item in serverInfoList)
            {
                if (dic.ContainsKey(item.Adid))
                {
                    if (IsUpdate(dic[item.Adid], item.Updatetime))
                    {
                        list.Add(item.Adid);
                    }
                }
                else
                {
                    list.Add(item.Adid);
                }
            }
            return list;
}

        private bool IsUpdate(string loacalDate, string serverDate)
        {
            bool isUpdate = false;

            DateTime localDate = DateTime.Now;
            DateTime updateDate = DateTime.Now;

            // Both times must parse; if either fails, the ad counts as current and is not fetched.
            // Equal parsed times also mean no update, so differently formatted strings naming the
            // same instant do not trigger a fetch.
            if (DateTime.TryParse(loacalDate, out localDate) && DateTime.TryParse(serverDate, out updateDate))
            {
                if (!updateDate.Equals(localDate))
                {
                    isUpdate = true;
                }
            }

            return isUpdate;
        }

        private static Dictionary<string, string> GetLocalInfoDic(List<PreloadAdInfo> localInfoList)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // A duplicate ad id in the local list makes Add throw ArgumentException.
            foreach(PreloadAdInfo item in localInfoList){
                dic.Add(item.Adid, item.Updatetime);
            }
            return dic;
        }

        private static List<PreloadAdInfo> GetInfoListFromJason(string jasonStr)
        {
            List<PreloadAdInfo> list = new List<PreloadAdInfo>();
            // For example "{a},{b},{c}" splits into "{a", "b" and "c}"; empty pieces are skipped.
            string[] arr = jasonStr.Split(new string[] { ConstantStr.GH_PreLoadSplit }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string item in arr)
            {
                AddAdInfo(list, item);
            }

            return list;
        }

        private static void AddAdInfo(List<PreloadAdInfo> adInfoList, string allStr)
        {
            // Each piece's exception is swallowed, so one malformed entry does not stop the rest.
            try
            {
                string adid = CommonUtil.GetStyleProperty(allStr, "adid", 3, '"');

                if (!string.IsNullOrEmpty(adid))
                {
                    PreloadAdInfo adInfo = new PreloadAdInfo();
                    adInfo.AllStr = allStr;
                    adInfo.Adid = adid;
                    // A missing update time is stored as an empty string, which later fails to
                    // parse.
                    adInfo.Updatetime = CommonUtil.GetStyleProperty(allStr, "updatetime", 3, '"') ?? string.Empty;
                    adInfoList.Add(adInfo);
                } 
            }
            catch
            {

            }
            
        }

        #endregion

        private void UpdateAdBody(List<string> updateList)
        {
            mUpdateIdList = new List<string>();
            // The bodies arrive on pool threads, so both lists change only under this lock.
            lock (mUpdateIdList)
            {
                foreach (string item in updateList)
                {
                    mUpdateIdList.Add(item);
                    // Each id is listed before its request starts, and replies that arrive during
                    // this loop wait for the lock until all requests are sent.
                    GetBody(item);
                }
            }
        }

        private void GetBody(string adid)
        {
            string url = FormatUpdateBodyUrl(adid);
            GetServerInfo getInfo = new GetServerInfo();
            getInfo.GetInfoFinishEvent += new EventHandler(updateBody_GetInfoFinishEvent);
            getInfo.GetInfoFromUrl(url);    
        }

        private string FormatUpdateBodyUrl(string adid)
        {
            string postStr = "get=body&ver=1.0" +
                           "&adid=" + adid +
                           "&adunit=" + AdUnitId+
                           "&client=3" +
                           "&uuid=" + DeviceId +
                           "&ghver=" + ConstantStr.GH_SDK_Version +
                           "&appver=" + CommonUtil.mDeviceInfo.AppVersion + 
                           "&check=sha1";

            string token = Sha1Cryp(postStr + Key,Key);
            string url = ConstantStr.GH_PreLoad_Url + postStr + "&token=" + token;

            return url;
        }

        private void updateBody_GetInfoFinishEvent(Object sender, EventArgs e)
        {
            string str = sender.ToString();
            if (!string.IsNullOrEmpty(str))
            {
                string adid = CommonUtil.GetStyleProperty(str, "adid", 3, '"');

                // Bodies without an ad id are discarded.
                if (string.IsNullOrEmpty(adid)) return;

                lock (mUpdateIdList)
                {
                    // A body for an id that is not pending is still stored and recorded.
                    if (mUpdateIdList.Contains(adid))
                    {
                        mUpdateIdList.Remove(adid);
                    }
                    StorageUtil.AddPreloadAdInfo(adid, str);                      
                    UpdateLocalInfo(adid);
                }
            }
        }

        private void UpdateLocalInfo(string adid)
        {
            try{

                PreloadAdInfo item = null;
                // The server's header entry supplies the update time recorded locally; an id
                // absent from it leaves the local list untouched.
                foreach (PreloadAdInfo temp in mServerInfoList)
                {
                    if (adid.Equals(temp.Adid))
                    {
                        item = temp;
                        break;
                    }
                }

                if (item == null) return;

                for (int i = 0; i < mLocalInfoList.Count; i++)
                {
                    if (adid.Equals(mLocalInfoList[i].Adid))
                    {
                        mLocalInfoList.RemoveAt(i);
                    }
                }

                // Saving the server's entry makes the next check see matching times and skip this
                // ad.
                mLocalInfoList.Add(item);             

                StorageUtil.UpdatePreloadAdInfoList(mLocalInfoList);
            }catch{}
            
        }

        /// <summary>
        /// Cuts from the first "&lt;html&gt;" through the first "html&gt;" followed by a quote,
        /// dropping that quote. E.g. body x"&lt;html&gt;a&lt;/html&gt;" gives start 2, end 11 and
        /// length 11+6-2-1=14, so the result is "&lt;html&gt;a&lt;/html&gt;". If either marker is
        /// missing, the result is empty.
        /// </summary>
        internal static string GetHtmlStrFromPreloadBody(string body)
        {
            string str = string.Empty;
            if (body.Length > 0)
            {
                string startStr = "<html>";
                string endStr = "html>\"";

                int startIndex = body.IndexOf(startStr);
                int endIndex = body.IndexOf(endStr);
                if (startIndex != -1 && endIndex != -1)
                {
                    str = body.Substring(startIndex, endIndex + endStr.Length - startIndex - 1);
                }
            }
            
            // Removing backslashes unescapes quotes written as backslash-quote in the body.
            str = str.Replace("\\", "");
            return str;
        }
    }

    /// <summary>
    /// One header entry: ad id, update time and the raw text it was parsed from.
    /// </summary>
    class PreloadAdInfo
    {
        public string Adid;
        public string Updatetime;
        public string AllStr;
    }
}

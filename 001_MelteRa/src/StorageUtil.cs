/*
 * Persists ad settings as small text files in isolated storage, all under one folder. Each record
 * is written as a run of entries, each made of a name wrapped in a marker on both sides, then the
 * value, then a separator; records are read back by splitting on the separator and matching the
 * wrapped name. Each unit id has one settings file holding a slot counter Num, the highest used
 * slot BackUpMaxNum and a daily update count. UpdateAdSettings writes ad settings into slot Num,
 * then AddGHSettingsNum records that slot and advances Num modulo 10; GetAdSettings later reads a
 * random slot from 0 to BackUpMaxNum. Preloaded ads are kept as one file per ad id plus a list
 * file, and errors are sent to ServerOperationControler.SendErrorInfo while defaults or empty
 * strings are returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MelteRa
{
    internal class StorageUtil
    {
        /// <summary>
        /// Folder holding every file written here; finding it absent during GetSettingInfo marks
        /// the app as used for the first time.
        /// </summary>
        static string mDirectoryPath = "GHAdForder";
        /// <summary>
        /// Appended to the unit id to name its settings file, e.g. unit u1 gives
        /// GHAdForder/u1GHSettings.txt.
        /// </summary>
        static string mFileName = "GHSettings.txt";
        /// <summary>
        /// Unit id, this name, slot number and .txt form each backup file name, e.g.
        /// GHAdForder/u1GHAdSettingsFile3.txt.
        /// </summary>
        static string mBackupAdSettingsFileName = "GHAdSettingsFile";
        static string mPreloadAdidListFileName = "GHPreloadAdidList.txt";
        static string mPreloadAd = "GHProLoadAd";


        /// <summary>
        /// Reads and parses the unit's settings file. If the folder is missing it is created and
        /// IsAppFirstUsed is set; if the file is missing, defaults are written to it and returned.
        /// Any exception is reported, and a null result is replaced by defaults.
        /// </summary>
        internal static SettingsInfo GetSettingInfo(string unitId)
        {
            SettingsInfo info = null;

            try
            {
                string settingsPath = GetSettingsPath(unitId);

                using (System.IO.IsolatedStorage.IsolatedStorageFile userStore = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (!userStore.DirectoryExists(mDirectoryPath))
                    {
                        try
                        {
                           userStore.CreateDirectory(mDirectoryPath);
                        }
                        catch
                        {
                        }
                        // Set even when CreateDirectory failed.
                        CommonUtil.IsAppFirstUsed = true;
                    }

                    if (!userStore.FileExists(settingsPath))
                    {
                        info = CommonUtil.GetDefaultSettingsInfo();
                        UpdateGHSettings(info, unitId);

                    }
                    else
                    {
                        using (System.IO.IsolatedStorage.IsolatedStorageFileStream fileReader = userStore.OpenFile(settingsPath, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite))
                        {
                            byte[] buffer = new byte[fileReader.Length];
                            fileReader.Read(buffer, 0, buffer.Length);
                            string settingStr = Encoding.UTF8.GetString(buffer, 0, buffer.Length);

                            info = ConverStrToSettingsInfo(settingStr);
                        }
                    }
                }

            }
            catch (Exception exception)
            {
                ServerOperationControler.SendErrorInfo(exception);
            }
            if (info == null)
            {
                info = CommonUtil.GetDefaultSettingsInfo();
            }
            return info;
        }








        /// <summary>
        /// Overwrites the unit's settings file with the four fields of info.
        /// </summary>
        internal static void UpdateGHSettings(SettingsInfo info, string unitId)
        {
            string filePath = GetSettingsPath(unitId);
            string settingsStr = ConvertGHSettingsToStr(info);
            UpdateStorageFileInfo(filePath, settingsStr);
        }


        private static string GetSettingsPath(string unitId)
        {
            return mDirectoryPath + "/" + unitId + mFileName;
        }


        /// <summary>
        /// Field order does not matter, since GetSettingValue looks each name up when reading.
        /// </summary>
        private static string ConvertGHSettingsToStr(SettingsInfo info)
        { 
            StringBuilder sb = new StringBuilder();
            SBAppend(sb, "LastDayActivity", info.LastDayActivity.ToString());
            SBAppend(sb, "Num", info.Num.ToString());
            SBAppend(sb, "BackUpMaxNum", info.BackUpMaxNum.ToString());
            SBAppend(sb, "DayAdSettingsUpdateNumCount", info.DayAdSettingsUpdateNumCount.ToString());

            return sb.ToString();
        }


        /// <summary>
        /// An empty string returns a fresh SettingsInfo; absent or unparsable fields get the
        /// TryParse failure values, DateTime.MinValue and 0.
        /// </summary>
        private static SettingsInfo ConverStrToSettingsInfo(string settingStr)
        {
            SettingsInfo info = new SettingsInfo();
            if (!string.IsNullOrEmpty(settingStr))
            {
                
                string[] temp = settingStr.Split(new string[] { ConstantStr.GH_SplitStr }, StringSplitOptions.RemoveEmptyEntries);
                List<string> dataList = new List<string>();
                foreach (string str in temp)
                {
                    dataList.Add(str);
                }
            

                string lastDayActivityStr = GetSettingValue(dataList, "LastDayActivity");
                string NumStr = GetSettingValue(dataList, "Num");
                string backUpMaxNumStr = GetSettingValue(dataList, "BackUpMaxNum");
                string dayAdSettingsUpdateNumCountStr = GetSettingValue(dataList, "DayAdSettingsUpdateNumCount");


                DateTime.TryParse(lastDayActivityStr, out info.LastDayActivity);
                int.TryParse(NumStr, out info.Num);
                int.TryParse(backUpMaxNumStr, out info.BackUpMaxNum);
                int.TryParse(dayAdSettingsUpdateNumCountStr, out info.DayAdSettingsUpdateNumCount);
            }
            return info;
        }












        /// <summary>
        /// Picks a random backup slot and parses that file; e.g. BackUpMaxNum 3 gives rd.Next(4), a
        /// slot from 0 to 3. A missing slot file is created empty by GetStrFromFile and parses to a
        /// blank AdSettingsInfo.
        /// </summary>
        internal static AdSettingsInfo GetAdSettings(string unitId)
        {
            AdSettingsInfo adSettings = new AdSettingsInfo();
            Random rd = new Random();
            SettingsInfo ghSettingsInfo = CommonUtil.GetSettingsFromDicByUnidId(unitId);
            int num = rd.Next(ghSettingsInfo.BackUpMaxNum + 1);

            try
            {
                string filePath = FormatAdSettingsFilePath(num, unitId);
                string adSettingsStr = GetStrFromFile(filePath);
                adSettings = ConverStrToAdSettingsInfo(adSettingsStr);
            }
            catch (Exception exception)
            {
                ServerOperationControler.SendErrorInfo(exception);
            }
            return adSettings;
        }



        /// <summary>
        /// Absent entries leave string fields empty, IsDebugMode false and PlatformAdType 0, which
        /// is AdType.None; a stored integer is cast as is, e.g. 4 becomes AdType.AirAd.
        /// </summary>
        private static AdSettingsInfo ConverStrToAdSettingsInfo(string settingStr)
        {
            AdSettingsInfo ghInfo = new AdSettingsInfo();
            if (!string.IsNullOrEmpty(settingStr))
            {
                try
                {
                    string[] temp = settingStr.Split(new string[] { ConstantStr.GH_SplitStr }, StringSplitOptions.RemoveEmptyEntries);
                    List<string> dataList = new List<string>();

                    foreach (string str in temp)
                    {
                        dataList.Add(str);
                    }

                    ghInfo.AdID = GetSettingValue(dataList, "AdID");
                    ghInfo.AdType = GetSettingValue(dataList, "AdType");
                    ghInfo.AdUpdateTime = GetSettingValue(dataList, "AdUpdateTime");
                    ghInfo.AppActivityUrl = GetSettingValue(dataList, "AppActivityUrl");
                    ghInfo.Appear = GetSettingValue(dataList, "Appear");
                    ghInfo.AppId = GetSettingValue(dataList, "AppId");
                    ghInfo.ClikUrl = GetSettingValue(dataList, "ClikUrl");
                    ghInfo.ClostBtnStyle = GetSettingValue(dataList, "ClostBtnStyle");
                    ghInfo.DayActivityUrl = GetSettingValue(dataList, "DayActivityUrl");
                    ghInfo.FailUrl = GetSettingValue(dataList, "FailUrl");
                    ghInfo.ImpUrl = GetSettingValue(dataList, "ImpUrl");
                    ghInfo.Keys = GetSettingValue(dataList, "Keys");
                    ghInfo.Refresh = GetSettingValue(dataList, "Refresh");
                    ghInfo.Style = GetSettingValue(dataList, "Style");
                    ghInfo.Type = GetSettingValue(dataList, "Type");
                    ghInfo.UnitId = GetSettingValue(dataList, "UnitId");
                    

                    //Height Width
                    string heightStr = GetSettingValue(dataList, "Height");
                    // Both sizes stay strings here and are parsed by
                    // CommonUtil.SetAdSettingsHightWidth.
                    string widthStr = GetSettingValue(dataList, "Width");
                    CommonUtil.SetAdSettingsHightWidth(ghInfo,heightStr, widthStr);

                    
                    

                    string isDebugModeStr = GetSettingValue(dataList, "IsDebugMode");
                    bool.TryParse(isDebugModeStr, out ghInfo.IsDebugMode);

                    string platformAdTypeStr = GetSettingValue(dataList, "PlatformAdType");
                    int num = 0;
                    int.TryParse(platformAdTypeStr, out num);
                    ghInfo.PlatformAdType = (AdType)num;


                }
                catch (Exception exception)
                {
                    ServerOperationControler.SendErrorInfo(exception);
                }

            }
            return ghInfo;
        }


        /// <summary>
        /// Writes one entry as marker, name, marker, value, separator; e.g. name Num with value 3
        /// becomes marker + Num + marker + 3 + separator.
        /// </summary>
        private static void SBAppend(StringBuilder sb, string name, string value)
        {
            try
            {
                sb.Append(ConstantStr.GH_NameTail);
                sb.Append(name);
                sb.Append(ConstantStr.GH_NameTail);
                sb.Append(value);
                sb.Append(ConstantStr.GH_SplitStr);
            }
            catch (Exception exception)
            {
                ServerOperationControler.SendErrorInfo(exception);
            }
        }




        /// <summary>
        /// Works on the shared settings object from CommonUtil; once DayAdSettingsUpdateNumCount
        /// reaches 10, calls return without writing. Otherwise the count is raised before the write
        /// and saved through AddGHSettingsNum.
        /// </summary>
        internal static void UpdateAdSettings(AdSettingsInfo adSettingsInfo, string unitId)
        {

            SettingsInfo ghSettingsInfo = CommonUtil.GetSettingsFromDicByUnidId(unitId);
            if (ghSettingsInfo.DayAdSettingsUpdateNumCount >= 10)
            {
                return;
            }

            try
            {
                ghSettingsInfo.DayAdSettingsUpdateNumCount++;

                // Writes into slot Num, replacing whatever that slot held before.
                int currentNum = ghSettingsInfo.Num;

                string filePath = FormatAdSettingsFilePath(currentNum, unitId);
                string adSettingsStr = ConvertAdSettingsToStr(adSettingsInfo);
                UpdateStorageFileInfo(filePath, adSettingsStr);

                AddGHSettingsNum(unitId, ghSettingsInfo);
            }
            catch (Exception exception)
            {
                ServerOperationControler.SendErrorInfo(exception);
            }
        }

        /// <summary>
        /// Height, Width and IsDebugMode are written with ToString, and PlatformAdType as its
        /// integer value, matching how ConverStrToAdSettingsInfo parses them.
        /// </summary>
        private static string ConvertAdSettingsToStr(AdSettingsInfo info)
        {
            StringBuilder sb = new StringBuilder();

            SBAppend(sb, "AdID", info.AdID);
            SBAppend(sb, "AdType", info.AdType);
            SBAppend(sb, "AdUpdateTime", info.AdUpdateTime);
            SBAppend(sb, "AppActivityUrl", info.AppActivityUrl);
            SBAppend(sb, "Appear", info.Appear);
            SBAppend(sb, "AppId", info.AppId);
            SBAppend(sb, "ClikUrl", info.ClikUrl);
            SBAppend(sb, "ClostBtnStyle", info.ClostBtnStyle);
            SBAppend(sb, "DayActivityUrl", info.DayActivityUrl);
            SBAppend(sb, "FailUrl", info.FailUrl);
            SBAppend(sb, "Height", info.Height.ToString());
            SBAppend(sb, "ImpUrl", info.ImpUrl);
            SBAppend(sb, "IsDebugMode", info.IsDebugMode.ToString());
            SBAppend(sb, "Keys", info.Keys);
            SBAppend(sb, "PlatformAdType", ((int)info.PlatformAdType).ToString());
            SBAppend(sb, "Refresh", info.Refresh);
            SBAppend(sb, "Style", info.Style);
            SBAppend(sb, "Type", info.Type);
            SBAppend(sb, "UnitId", info.UnitId);
            SBAppend(sb, "Width", info.Width.ToString());


            return sb.ToString();
        }


        private static string FormatAdSettingsFilePath(int num, string unitId)
        {
            return mDirectoryPath + "/" + unitId + mBackupAdSettingsFileName + num + ".txt";
        }




        /// <summary>
        /// Raises BackUpMaxNum to the slot just written, moves Num to the next slot modulo 10 and
        /// saves. E.g. Num 9 with BackUpMaxNum 8 gives BackUpMaxNum 9 and Num 0, so slots 0 to 9
        /// are in use and GetAdSettings may pick any of them.
        /// </summary>
        internal static void AddGHSettingsNum(string unitId, SettingsInfo info)
        {
            int currentNum = info.Num;
            if(info.BackUpMaxNum < currentNum)
            {
                info.BackUpMaxNum = currentNum;
            }

            info.Num = (currentNum + 1) % 10;

            UpdateGHSettings(info, unitId);
        }











        /// <summary>
        /// Returns the raw list file content; when the file is missing the read creates an empty
        /// one and returns an empty string.
        /// </summary>
        internal static string GetLocalPreloadAdInfoStr()
        {
            string path = FormatPreloadAdidListPath();
            return GetStrFromFile(path);
        }

        /// <summary>
        /// Deletes each listed ad file and then the list file itself; files that do not exist are
        /// skipped.
        /// </summary>
        internal static void ClearLocalPreloadAdInfo(List<string> adidList)
        {

            foreach(string ele in adidList)
            {
                string filePath = FormatProloadAdPath(ele);
                DeleteFlieByPath(filePath);
            }

            
            {
                string path = FormatPreloadAdidListPath();
                DeleteFlieByPath(path);
            }
        }


        internal static void UpdatePreloadAdInfoList(List<PreloadAdInfo> infoList)
        {
            string path = FormatPreloadAdidListPath();
            
            string retStr = ConvertPreloadAdInfoListToStr(infoList);
            UpdateStorageFileInfo(path, retStr);
        }

        /// <summary>
        /// Appends each entry's AllStr followed by the preload separator, so the result ends with a
        /// separator and an empty list gives an empty string.
        /// </summary>
        private static string ConvertPreloadAdInfoListToStr(List<PreloadAdInfo> infoList)
        {
            StringBuilder sb = new StringBuilder();

            foreach(PreloadAdInfo ele in infoList)
            {
                sb.Append(ele.AllStr);
                sb.Append(ConstantStr.GH_PreLoadSplit);
            }

            return sb.ToString();
        }



        private static string FormatPreloadAdidListPath()
        {
            return mDirectoryPath + "/" + mPreloadAdidListFileName;
        }



        /// <summary>
        /// Overwrites any earlier content stored for the same id.
        /// </summary>
        internal static void AddPreloadAdInfo(string adid, string value)
        {
            string filePath = FormatProloadAdPath(adid);
            UpdateStorageFileInfo(filePath, value);

        }

        internal static string GetPreloadAdInfo(string adid)
        {
            string filePath = FormatProloadAdPath(adid);
            return GetStrFromFile(filePath); 
        }


        internal static string FormatProloadAdPath(string adid)
        {
            return mDirectoryPath + "/" + mPreloadAd + adid + ".txt";
        }
















        /// <summary>
        /// FileMode.Create truncates an existing file, so each call replaces the whole content; the
        /// folder itself is created in GetSettingInfo, not here.
        /// </summary>
        internal static void UpdateStorageFileInfo(string path, string value)
        {
            try
            {
                using (System.IO.IsolatedStorage.IsolatedStorageFile userStore = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (System.IO.IsolatedStorage.IsolatedStorageFileStream fileStream = userStore.OpenFile(path, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite))
                    {
                        byte[] fileBytes = Encoding.UTF8.GetBytes(value);
                        fileStream.Write(fileBytes, 0, fileBytes.Length);
                    }
                }
            }
            catch (Exception exception)
            {
                ServerOperationControler.SendErrorInfo(exception);
            }

        }


        /// <summary>
        /// OpenOrCreate means that reading a missing path leaves an empty file behind and returns
        /// an empty string.
        /// </summary>
        private static string GetStrFromFile(string path)
        {
            string str = string.Empty;
            try
            {
                using (System.IO.IsolatedStorage.IsolatedStorageFile userStore = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (System.IO.IsolatedStorage.IsolatedStorageFileStream fileReader = userStore.OpenFile(path, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite))
                    {
                        byte[] buffer = new byte[fileReader.Length];
                        fileReader.Read(buffer, 0, buffer.Length);
                        str = Encoding.UTF8.GetString(buffer, 0, buffer.Length);
                    }
                }
            }
            catch (Exception exception)
            {
                ServerOperationControler.SendErrorInfo(exception);

            }
            return str;
        }








        /// <summary>
        /// Finds the first entry containing the wrapped name, strips that prefix and removes the
        /// entry so it cannot match a later lookup. E.g. marker + Num + marker + 3 yields 3, and an
        /// absent name yields an empty string.
        /// </summary>
        private static string GetSettingValue(List<string> dataList, string name)
        {
            string value = string.Empty;
            string targetStr = ConstantStr.GH_NameTail + name + ConstantStr.GH_NameTail;
            try
            {
                for (int i = 0; i < dataList.Count; i++)
                {
                    if (dataList[i].Contains(targetStr))
                    {

                        // Removing by length from position 0 relies on the wrapped name starting
                        // the entry, as SBAppend writes it.
                        value = dataList[i].Remove(0, targetStr.Length);
                        dataList.RemoveAt(i);
                        break;
                    }
                }
            }
            catch (Exception exception)
            {
                ServerOperationControler.SendErrorInfo(exception);
            }

            return value;
        }


        /// <summary>
        /// Deletes only when the file exists, so a missing file is not treated as an error.
        /// </summary>
        private static void DeleteFlieByPath(string path)
        {
            try
            {
                using (System.IO.IsolatedStorage.IsolatedStorageFile userStore = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (userStore.FileExists(path))
                    {
                        userStore.DeleteFile(path);
                    }
                }
            }
            catch (Exception exception)
            {
                ServerOperationControler.SendErrorInfo(exception);
            }
        }




    }
}

/*
 * Keeps asset bundles and their CSV resource list current under the persistent data path, and
 * loads bundles from there. Init copies listed bundles from streaming assets, and also from the
 * server when the app config asks for it, then loads the manifest that Load checks names against.
 * Each update runs the same way: a fetched resource list is compared by CheckResourceInfo with the
 * list saved on disk, only the returned rows are copied, and the new list is saved only when no
 * copy failed. A second path does the same for Utage bundles with progress reporting, and Update
 * unloads idle loaders kept in AllLoader.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Utage;

namespace GarmeVio.Core
{
    public class ResourceModule : IResourceModule
    {
        /// <summary>
        /// Must be assigned before GetDynamicStrageRoot or LoadUtageAssetManifest run, since both
        /// read its storage type and paths.
        /// </summary>
        public static AdvEngineStarterEx engineStarter;
        public static AdvEngine engine;
        /// <summary>
        /// Running total of the column 2 values of Utage rows copied so far; divided by bundleSize
        /// to report a fraction.
        /// </summary>
        private float utageAssetProgress = 0.0f;
        /// <summary>
        /// Appended by Load to every requested name before lower-casing, so "UI/Main" is looked up
        /// as "ui/main.bytes".
        /// </summary>
        const string AssetBundleExtensionName = ".bytes";

        /// <summary>
        /// Stays null until the success callback started by LoadUtageAssetManifest fires.
        /// </summary>
        static UnityEngine.AssetBundleManifest utageAssetBundleManifest;
        /// <summary>
        /// Kept in a field only so UnLoadManifestWWW can release it later.
        /// </summary>
        WWWLoader utageWWW;

        /// <summary>
        /// Server storage types combine the server URL with the runtime target name; streaming
        /// types combine the resource dir and target name under persistentDataPath and add a file
        /// protocol. Any other type logs an error and returns an empty string.
        /// </summary>
        public static string GetDynamicStrageRoot()
        {
            switch (engineStarter.Strage)
            {
                case AdvEngineStarter.StrageType.Server:
                case AdvEngineStarter.StrageType.ServerAndLocalScenario:
                case AdvEngineStarter.StrageType.LocalAndServerScenario:
                    return Utage.FilePathUtil.Combine(engineStarter.ServerUrl, AssetBundleHelper.RuntimeAssetBundleTarget().ToString());
                case AdvEngineStarter.StrageType.StreamingAssets:
                case AdvEngineStarter.StrageType.StreamingAssetsAndLocalScenario:
                    string streamingAssetsDir = Utage.FilePathUtil.Combine(engineStarter.RootResourceDir, AssetBundleHelper.RuntimeAssetBundleTarget().ToString());
                    return FilePathUtil.AddFileProtocol(FilePathUtil.Combine(Application.persistentDataPath, streamingAssetsDir));
                default:
                    Debug.LogError("UnDefine");
                    return string.Empty;
            }
        }

        public static AssetBundleManifest UtageAssetBundleManifest => utageAssetBundleManifest;

        /// <summary>
        /// Returns at once; UtageAssetBundleManifest is filled in later by the callback, so readers
        /// must wait for it. The target name is appended again to a root that already ends with it,
        /// giving &lt;root&gt;/&lt;target&gt;/&lt;target&gt;.
        /// </summary>
        public void LoadUtageAssetManifest()
        {
            utageWWW = new WWWLoader();
            string assetBundleTargetDir = Utage.FilePathUtil.Combine(GetDynamicStrageRoot(), AssetBundleHelper.RuntimeAssetBundleTarget().ToString());
            utageWWW.Init(assetBundleTargetDir, (loader) =>
            {
                loader.LoadAsset((mLoader) =>
                {
                    utageAssetBundleManifest = mLoader.Asset as UnityEngine.AssetBundleManifest;
                });
            }, (loader, error) =>
            {
                Debug.LogError(error);
            });
            utageWWW.Load();
        }

        /// <summary>
        /// Does nothing if LoadUtageAssetManifest was never called.
        /// </summary>
        public void UnLoadManifestWWW()
        {
            if (utageWWW != null)
            {
                utageWWW.Unload();
            }
        }

        /// <summary>
        /// Coroutine that reads the Utage resource list from streaming assets, compares it with the
        /// copy saved under persistentDataPath, and copies changed bundles before calling callback.
        /// The callback runs in every case, including a failed read or nothing to update.
        /// </summary>
        public IEnumerator DoUpdataUtage(Action<float> update,Action callback)
        {
            string resourceInfo = string.Empty;
            // Relative folder used both as the source under streamingAssetsPath and as the
            // destination under persistentDataPath.
            string root = Utage.FilePathUtil.Combine("Norvatec", AssetBundleHelper.RuntimeAssetBundleTarget().ToString());
            string outPath = FilePathUtil.Combine(Application.persistentDataPath, root);
            UtageBytesRequest infoRequest = new UtageBytesRequest();

            infoRequest.Load(FilePathUtil.AddFileProtocol(FilePathUtil.Combine(Application.streamingAssetsPath, root, ResourceInfoFileName)),RequestOption.Stream,(bytes)=> 
            {
                resourceInfo = System.Text.Encoding.Default.GetString(bytes);
            },(l,error)=>
            {
                Debug.LogError(error);
            });

            while (!infoRequest.IsDone)
            {
                yield return null;
            }

            // An empty string means the read failed or the file was empty, so the update is
            // skipped.
            if (!string.IsNullOrEmpty(resourceInfo))
            {
                long bundleSize;
                StringGridRow[] row = CheckResourceInfo(FilePathUtil.Combine(outPath,ResourceInfoFileName), resourceInfo, out bundleSize);
                // CheckResourceInfo returns null when the saved list is already current.
                if (row != null && row.Length > 0) 
                {
                    yield return DoUpdateUtageAssetbundle(row, resourceInfo, root, bundleSize, update);
                }
            }

            if (callback != null)
                callback();
        }

        /// <summary>
        /// Starts a request for every row at once and counts finished rows in index; rows rejected
        /// for a bad name count immediately, so the wait ends when index reaches rows.Length. The
        /// new list is saved only when loadError stays empty, so after any failure the old list
        /// remains and the next run compares against it again.
        /// </summary>
        IEnumerator DoUpdateUtageAssetbundle(StringGridRow[] rows, string info,string rootPath,long bundleSize, Action<float> update)
        {
            int index = 0;
            string loadError =  string.Empty;
            utageAssetProgress = 0.0f;
            for (int i = 0; i < rows.Length; i++)
            {
                string assetName = rows[i].ParseCell<string>(0);
                if (string.IsNullOrEmpty(assetName))
                {
                    var log = string.Format("AssetbundleName is null from index{0}!", i);
                    Debug.LogError(log);
                    loadError += log;
                    index++;
                    continue;
                }

                // GetFullPath resolves "..", so a name such as "../x" that leaves the root folder
                // is rejected.
                if (!IsPathInside(FilePathUtil.Combine(Application.persistentDataPath, rootPath), FilePathUtil.Combine(Application.persistentDataPath, rootPath, assetName)))
                {
                    var log = string.Format("AssetbundleName is invalid from index{0}: {1}!", i, assetName);
                    Debug.LogError(log);
                    loadError += log;
                    index++;
                    continue;
                }

                UtageBytesRequest assetBytesRequest = new UtageBytesRequest();

                string assetEntryPoint = FilePathUtil.AddFileProtocol(FilePathUtil.Combine(Application.streamingAssetsPath,rootPath, assetName));
                // A for loop has one shared i, so the callback needs its own copy to read the
                // right row after the loop has moved on.
                int curAssetId = i;
                assetBytesRequest.Load(assetEntryPoint, RequestOption.Stream, (bytes) =>
                {
                    utageAssetProgress += rows[curAssetId].ParseCell<long>(2);
                    string TargetPath = FilePathUtil.Combine(Application.persistentDataPath, rootPath, assetName);
                    FilePathUtil.SaveBytes(TargetPath, bytes);
                    index++;
                }, (loader, error) =>
                {
                    Debug.LogError(string.Format("AssetbundleName: {0}, {1}", assetName, error));
                    loadError += error;
                    index++;
                });
            }

            // Reports progress every frame; with 30 of 120 bytes copied, update receives 0.25.
            while (index < rows.Length)
            {
                if (update != null)
                    update(utageAssetProgress / bundleSize);
                yield return null;
            }

            // On any error the old list is kept, so the failed rows are still listed as changed
            // next time.
            if (string.IsNullOrEmpty(loadError))
            {
                string infoTargetPath = FilePathUtil.Combine(Application.persistentDataPath, rootPath, ResourceInfoFileName);
                SaveResourceInfo(infoTargetPath, info);
            }

            // Needs AllLoader, which only Init creates.
            CleanAllLoader();
        }

        /// <summary>
        /// Coroutine that loads a bundle from url with the stream option and then calls exactly one
        /// of the two callbacks; a non-null Error selects onFailed. Neither callback is
        /// null-checked, so callers must pass both.
        /// </summary>
        public IEnumerator LoadUtageAsset(string url, Action<UtageBundleRequest> onComplete, Action<string> onFailed)
        {
            UtageBundleRequest request = new UtageBundleRequest();
            request.Load(url, RequestOption.Stream);

            while (!request.IsDone)
            {
                yield return null;
            }

            if (request.Error != null)
            {
                onFailed(request.Error);
            }
            else
            {
                onComplete(request);
            }
        }

        const string ResourceInfoFileName = "ResourceInfo.csv";
        /// <summary>
        /// Relative folder, "Bundles/" followed by the platform name, under persistentDataPath
        /// where Init stores bundles.
        /// </summary>
        public static string AssetBundlePath { get { return "Bundles/" + FilePathUtil.GetPlatformName(); } }

        /// <summary>
        /// Set by the manifest callback in Init; AssetBundleCheck reads it, so Load must only be
        /// used after Init.
        /// </summary>
        public static AssetBundleManifest Manifest { get; private set; }
        /// <summary>
        /// Loaders keyed by name; Update unloads idle ones and CleanAllLoader unloads all of them.
        /// </summary>
        public Dictionary<string, ILoader> AllLoader { get; private set; }

        /// <summary>
        /// Unknown options fall back to streamingAssetsPath, the same as Stream.
        /// </summary>
        public string GetResourceRootPath(RequestOption option)
        {
            switch (option)
            {
                case RequestOption.Local: return Application.persistentDataPath;
                case RequestOption.Stream: return Application.streamingAssetsPath;
                case RequestOption.Server: return App.Instance.AppConfig.serverUrl;
                default: return Application.streamingAssetsPath;
            }
        }
        /// <summary>
        /// Only 0 while Init runs and 1 once it ends.
        /// </summary>
        private float initProgress;
        public float InitProgress { get { return initProgress; } }

        private string progressDesc = string.Empty;
        public string ProgressDesc { get { return progressDesc; } }

        /// <summary>
        /// Fixed display name for this module.
        /// </summary>
        public string ModuleName { get { return "资源管理模块"; } }

        /// <summary>
        /// Copies from streaming assets first, then from the server when configured. Both passes
        /// use the same saved list at outPath, so the server pass compares against the list the
        /// stream pass just saved and copies only what differs from it. Afterwards it loads the
        /// manifest at Bundles/&lt;platform&gt;/&lt;platform&gt; under persistentDataPath.
        /// </summary>
        [Priority(0)]
        public IEnumerator Init()
        {
            initProgress = 0;
            AllLoader = new Dictionary<string, ILoader>();
            var outPath = FilePathUtil.Combine(Application.persistentDataPath, AssetBundlePath, ResourceInfoFileName);
            yield return DoUpdataFromOption(RequestOption.Stream, outPath);

            if (App.Instance.AppConfig.resourceType == AppConfig.ResourceType.Server)
            {
                yield return DoUpdataFromOption(RequestOption.Server, outPath);
            }

            var manifestUrl = FilePathUtil.Combine(Application.persistentDataPath, AssetBundlePath, FilePathUtil.GetPlatformName());
            manifestUrl = FilePathUtil.AddFileProtocol(manifestUrl);
            manifestUrl = FilePathUtil.Format(manifestUrl);
            WWWLoader manifestLoader = new WWWLoader();
            manifestLoader.Init(manifestUrl, (ILoader loader) =>
            {
                loader.LoadAsset((mLoader) =>
                {
                    Manifest = mLoader.Asset as UnityEngine.AssetBundleManifest;
                });
            }, (loader, error) =>
            {
                Debug.LogError(error);
            });
            manifestLoader.Load();

            // Waits for Manifest as well as completion, unless the manifest failed to load.
            while (!manifestLoader.IsDone || Manifest == null && string.IsNullOrEmpty(manifestLoader.Error))
            {
                yield return null;
            }

            // Runs once the wait ends, whether or not Manifest was set.
            manifestLoader.Unload();
            manifestLoader = null;
            // Set to 1 even when the manifest failed to load.
            initProgress = 1;
        }

        public void Start()
        {

        }

        public void Disable()
        {

        }

        /// <summary>
        /// Returns null and logs when the manifest lists no such bundle, so callers must check the
        /// result; otherwise the returned request loads from the local root and reports through
        /// callback.
        /// </summary>
        public IAssetRequest<BundleRequest> Load(string assetName, LoadCompleteCallback<BundleRequest> callback)
        {
            assetName = (assetName + AssetBundleExtensionName).ToLower();

            if (AssetBundleCheck(assetName))
            {
                BundleRequest request = new BundleRequest();
                request.Load(assetName, RequestOption.Local, callback);
                return request;
            }

            Debug.LogError("Not Find Assetbundle:" + assetName);
            return null;
        }

        /// <summary>
        /// Unloads every loader, including ones still retained, and empties the dictionary.
        /// </summary>
        public void CleanAllLoader()
        {
            foreach (var v in AllLoader)
            {
                v.Value.Unload();
            }

            AllLoader.Clear();
        }

        /// <summary>
        /// Seconds a finished, unretained loader may stay idle before Update unloads it.
        /// </summary>
        float interval = 1;
        /// <summary>
        /// Reused buffer of keys to remove, since the dictionary cannot change while it is being
        /// enumerated.
        /// </summary>
        List<string> unload = new List<string>();
        public void Update()
        {
            if (AllLoader.Count > 0)
            {
                foreach (var v in AllLoader)
                {
                    // Only finished loaders with no retains age; CreatedTime is used here as an
                    // idle timer summed from frame times.
                    if (v.Value.RetainCount == 0 && v.Value.IsDone)
                    {
                        v.Value.CreatedTime += Time.deltaTime;
                        if (v.Value.CreatedTime >= interval)
                        {
                            unload.Add(v.Key);
                            v.Value.Unload();
                        }
                    }
                }

                // Removal happens after the foreach because changing a Dictionary during
                // enumeration throws InvalidOperationException.
                for (int i = 0; i < unload.Count; ++i)
                {
                    AllLoader.Remove(unload[i]);
                }

                unload.Clear();
            }
        }

        /// <summary>
        /// Linear, exact, case-sensitive search of the manifest's bundle names; requires Manifest
        /// to be loaded.
        /// </summary>
        bool AssetBundleCheck(string assetBundleName)
        {
            string[] assetBundles = Manifest.GetAllAssetBundles();
            bool hasBundle = false;

            for (int i = 0; i < assetBundles.Length; i++)
            {
                if (assetBundles[i].Equals(assetBundleName))
                {
                    hasBundle = true;
                    break;
                }
            }

            return hasBundle;
        }

        /// <summary>
        /// Same flow as DoUpdataUtage, but the list and bundles are fetched by name through
        /// BytesRequest with the given option. Unlike that path, an empty row array still goes on:
        /// with zero rows the wait ends at once and the list is saved directly.
        /// </summary>
        IEnumerator DoUpdataFromOption(RequestOption option, string outPath)
        {
            string resourceInfo = string.Empty;
            BytesRequest infoRequest = new BytesRequest();

            infoRequest.Load(ResourceInfoFileName, option, (bytes) =>
            {
                resourceInfo = System.Text.Encoding.Default.GetString(bytes);
            }, (l, error) =>
            {
                Debug.LogError(error);
            });

            while (!infoRequest.IsDone)
            {
                yield return null;
            }

            if (!string.IsNullOrEmpty(resourceInfo))
            {
                long bundleSize;
                StringGridRow[] row = CheckResourceInfo(outPath, resourceInfo, out bundleSize);
                if (row != null)
                {
                    yield return DoUpdateAssetbundle(option, row, resourceInfo);
                }
            }
        }

        /// <summary>
        /// Same counting and saving rules as DoUpdateUtageAssetbundle, without progress reporting;
        /// files go under AssetBundlePath.
        /// </summary>
        IEnumerator DoUpdateAssetbundle(RequestOption option, StringGridRow[] rows, string info)
        {
            int index = 0;
            string loadError = string.Empty;
            for (int i = 0; i < rows.Length; i++)
            {
                string assetName = rows[i].ParseCell<string>(0);
                if (string.IsNullOrEmpty(assetName))
                {
                    var log = string.Format("AssetbundleName is null from index{0}!", i);
                    Debug.LogError(log);
                    loadError += log;
                    index++;
                    continue;
                }

                if (!IsPathInside(FilePathUtil.Combine(Application.persistentDataPath, AssetBundlePath), FilePathUtil.Combine(Application.persistentDataPath, AssetBundlePath, assetName)))
                {
                    var log = string.Format("AssetbundleName is invalid from index{0}: {1}!", i, assetName);
                    Debug.LogError(log);
                    loadError += log;
                    index++;
                    continue;
                }

                BytesRequest assetBytesRequest = new BytesRequest();

                // assetName is declared inside the loop body, so each callback keeps its own name.
                assetBytesRequest.Load(assetName, option, (bytes) =>
                {
                    string TargetPath = FilePathUtil.Combine(Application.persistentDataPath, AssetBundlePath, assetName);
                    FilePathUtil.SaveBytes(TargetPath, bytes);
                    index++;
                }, (loader, error) =>
                {
                    Debug.LogError(string.Format("AssetbundleName: {0}, {1}", assetName, error));
                    loadError += error;
                    index++;
                });

            }

            while (index < rows.Length)
            {
                yield return null;
            }

            if (string.IsNullOrEmpty(loadError))
            {
                string infoTargetPath = FilePathUtil.Combine(Application.persistentDataPath, AssetBundlePath, ResourceInfoFileName);
                SaveResourceInfo(infoTargetPath, info);
            }

            CleanAllLoader();
        }

        /// <summary>
        /// Both paths are normalized, and the base gets exactly one trailing separator, so a base
        /// of /d/Bundles becomes /d/Bundles/ and /d/BundlesX/a is rejected. The ordinal comparison
        /// is case-sensitive.
        /// </summary>
        private static bool IsPathInside(string baseDir, string path)
        {
            string fullBase = System.IO.Path.GetFullPath(baseDir).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            string fullPath = System.IO.Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.Ordinal);
        }

        /// <summary>
        /// Replaces any existing file with sourceInfo.
        /// </summary>
        void SaveResourceInfo(string path, string sourceInfo)
        {
            if (System.IO.File.Exists(path))
            {
                System.IO.File.Delete(path);
            }

            using (System.IO.StreamWriter streamWriter = System.IO.File.CreateText(path))
            {
                streamWriter.Write(sourceInfo);
                streamWriter.Flush();
                streamWriter.Close();
            }

        }

        /// <summary>
        /// Returns the fetched rows to copy and sums their column 2 values into bundleSize. With no
        /// saved list, all non-empty rows are returned. A positive CompareVersion result, or an
        /// equal version with matching column 1 on the first data row, returns null. Otherwise rows
        /// with a new name or a different column 1 are returned. For example, saved a(h1), b(h2)
        /// and fetched a(h1), b(h3), c(h4) with sizes 10, 20, 30 return b and c with bundleSize 50.
        /// </summary>
        StringGridRow[] CheckResourceInfo(string sourcePath, string targetResourceInfo, out long bundleSize)
        {
            bundleSize = 0;

            if (string.IsNullOrEmpty(targetResourceInfo))
            {
                Debug.LogError("Target resource info is null");
                return null;
            }

            string sourceResourceInfo = string.Empty;
            if (System.IO.File.Exists(sourcePath))
            {
                using (System.IO.StreamReader sr = System.IO.File.OpenText(sourcePath))
                {
                    sourceResourceInfo = sr.ReadToEnd();
                    sr.Close();
                }
            }

            StringGrid targetResourceGrid = new StringGrid("targetResourceGrid", CsvType.Csv, targetResourceInfo, 1);
            if (string.IsNullOrEmpty(sourceResourceInfo))
            {
                List<StringGridRow> allResourceList = new List<StringGridRow>();
                for (int i = targetResourceGrid.DataTopRow; i <= (targetResourceGrid.Rows.Count - 1); ++i)
                {
                    if (targetResourceGrid.Rows[i].IsEmpty)
                    {
                        continue;
                    }
                    bundleSize += targetResourceGrid.Rows[i].ParseCell<long>(2);
                    allResourceList.Add(targetResourceGrid.Rows[i]);
                }

                return allResourceList.ToArray();
            }

            StringGrid sourceResourceGrid = new StringGrid("sourceResourceGrid", CsvType.Csv, sourceResourceInfo, 1);

            // The first cell of the first row of each list holds its version string.
            string sourceResVer = sourceResourceGrid.Rows[0].Strings[0];
            string targetResVer = targetResourceGrid.Rows[0].Strings[0];
            int resourceVerNum = CommonUtil.CompareVersion(sourceResVer, targetResVer);
            if (resourceVerNum > 0)
            {
                return null;
            }

            string sourceCode = sourceResourceGrid.Rows[sourceResourceGrid.DataTopRow].ParseCell<string>(1);
            // Both rows are picked with the saved grid's DataTopRow.
            string targetCode = targetResourceGrid.Rows[sourceResourceGrid.DataTopRow].ParseCell<string>(1);
            if (resourceVerNum == 0 && sourceCode.Equals(targetCode))
            {
                return null;
            }

            List<StringGridRow> updateList = new List<StringGridRow>();

            for (int i = targetResourceGrid.DataTopRow; i <= (targetResourceGrid.Rows.Count - 1); ++i)
            {
                if (targetResourceGrid.Rows[i].IsEmpty)
                {
                    continue;
                }

                string targetName = targetResourceGrid.Rows[i].ParseCell<string>(0);
                // Despite its name, this stays true only when no saved row has the same name,
                // which marks the row as new.
                bool hasSameName = true;
                for (int j = sourceResourceGrid.DataTopRow; j <= (sourceResourceGrid.Rows.Count - 1); ++j)
                {
                    if (sourceResourceGrid.Rows[j].IsEmpty)
                    {
                        continue;
                    }

                    string sourceName = sourceResourceGrid.Rows[j].ParseCell<string>(0);
                    if (sourceName.Equals(targetName))
                    {
                        string sourceMD5 = sourceResourceGrid.Rows[j].ParseCell<string>(1);
                        string targetMD5 = targetResourceGrid.Rows[i].ParseCell<string>(1);
                        if (!sourceMD5.Equals(targetMD5))
                        {
                            bundleSize += targetResourceGrid.Rows[i].ParseCell<long>(2);
                            updateList.Add(targetResourceGrid.Rows[i]);
                        }

                        hasSameName = false;
                        break;
                    }
                }

                if (hasSameName)
                {
                    bundleSize += targetResourceGrid.Rows[i].ParseCell<long>(2);
                    updateList.Add(targetResourceGrid.Rows[i]);
                }
            }

            // An empty result is returned as null, like an up-to-date list.
            if (updateList.Count > 0)
            {
                return updateList.ToArray();
            }

            return null;
        }
    }
}

/*
 * Loads an asset bundle, and the bundles it depends on, through loaders shared in the resource
 * module's AllLoader table, keyed by asset name plus option text. Load finds or creates the main
 * loader and one loader per manifest dependency, retaining each shared one. When this request
 * created the main loader, it starts that download only after every dependency reports completion.
 * RequestCompleteCallback tells the caller the bundle is ready. LoadAsset asks the main loader for
 * its asset, after which this request's holds are released; ErrorCallback ends the request on a
 * failure and releases them instead.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GarmeVio.Core
{
    public class BundleRequest : IAssetRequest<BundleRequest>
    {
        private string assetName;
        private ILoader loader;
        private bool isDone;
        private string error;
        /// <summary>
        /// Maps each dependency name to its loader; each entry holds one retain taken in Load and
        /// given back when the asset loads or when an error occurs.
        /// </summary>
        private Dictionary<string, ILoader> dependencies = new Dictionary<string, ILoader>();
        /// <summary>
        /// True when this request created the main loader and so must start its download; a shared
        /// loader that was found is left to whoever created it.
        /// </summary>
        private bool isLoad;
        /// <summary>
        /// Set once this request's hold on the main loader is given back, so that hold is not
        /// released a second time.
        /// </summary>
        private bool isRelease;
        /// <summary>
        /// Counts dependencies that have reported completion; the main download starts when it
        /// reaches dependencyNames.Length.
        /// </summary>
        private int completeNum = 0;
        private string[] dependencyNames;
        private LoadCompleteCallback<BundleRequest> completeCallback;
        private LoadAssetCompleteCallback assetCompleteCallback;
        private LoadErrorCallback errorCallback;

        public string AssetName
        {
            get
            {
                return assetName;
            }
        }

        public Dictionary<string, ILoader> Dependencies
        {
            get
            {
                return dependencies;
            }
        }

        public bool IsDone
        {
            get
            {
                return isDone;
            }
        }

        public string Error
        {
            get
            {
                return error;
            }
        }

        /// <summary>
        /// 加载
        /// </summary>
        /// <param name="assetName"></param>
        /// <param name="option"></param>
        /// <param name="callback"></param>
        /// <param name="errorCallback"></param>
        public void Load(string assetName, RequestOption option, LoadCompleteCallback<BundleRequest> callback, LoadErrorCallback errorCallback = null)
        {
            IResourceModule resourceManager = App.Instance.Get<IResourceModule>();
            string[] dependenciesArray = GetDependencies(assetName);
            this.assetName = assetName;
            dependencyNames = dependenciesArray;
            completeCallback = callback;
            this.errorCallback = errorCallback;
            //加载资源主包
            if (resourceManager.AllLoader.ContainsKey(this.assetName + option.ToString()))
            {
                // Subscribing before Retain matters: Retain raises completeCallback or
                // errorCallback at once when the shared loader has already finished, so this
                // request hears the result inside this call.
                loader = resourceManager.AllLoader[this.assetName + option.ToString()];
                loader.completeCallback += RequestCompleteCallback;
                loader.errorCallback += ErrorCallback;
                loader.assetCompleteCallback += LoadAssetCompleteCallback;
                loader.Retain();
                isLoad = false;
            }
            else
            {
                // Init only records the URL and callbacks; the download starts later, after the
                // dependencies finish, or below when there are none.
                loader = new WWWLoader();
                string downURL = GetDownloadUrl(resourceManager, this.assetName, option);
                loader.Init(downURL, RequestCompleteCallback, ErrorCallback);
                loader.assetCompleteCallback += LoadAssetCompleteCallback;
                // Registering the loader under this key lets later requests for the same name and
                // option share it instead of downloading again.
                resourceManager.AllLoader.Add(this.assetName + option.ToString(), loader);
                isLoad = true;
            }

            if (dependenciesArray != null && dependenciesArray.Length > 0)
            {
                for (int i = 0; i < dependenciesArray.Length; i++)
                {
                    ILoader dependencyRequest = null;
                    // A dependency already in the table is shared; retaining it after subscribing
                    // replays a finished result straight into DependenciesCompleteCallback, so
                    // finished dependencies are counted at once.
                    if (resourceManager.AllLoader.ContainsKey(dependenciesArray[i] + option.ToString()))
                    {
                        dependencyRequest = resourceManager.AllLoader[dependenciesArray[i] + option.ToString()];
                        dependencyRequest.completeCallback += DependenciesCompleteCallback;
                        dependencyRequest.errorCallback += ErrorCallback;
                        dependencyRequest.Retain();
                    }
                    else
                    {
                        string dependenciesUrl = GetDownloadUrl(resourceManager, dependenciesArray[i], option);

                        // A new dependency starts right away because the main bundle waits for it;
                        // its Load call also takes this request's retain.
                        dependencyRequest = new WWWLoader();
                        dependencyRequest.Init(dependenciesUrl, DependenciesCompleteCallback, ErrorCallback);
                        dependencyRequest.Load();
                        resourceManager.AllLoader.Add(dependenciesArray[i] + option.ToString(), dependencyRequest);
                    }
                    // Dictionary.Add throws on a repeated key, so the dependency names must be
                    // distinct.
                    dependencies.Add(dependenciesArray[i], dependencyRequest);
                }

                // A shared main loader that has already finished fires the asset-complete event
                // only when an asset is loaded, perhaps before the dependencies above were added, so
                // the handler runs directly to release them.
                if (!isLoad && loader.IsDone)
                {
                    LoadAssetCompleteCallback(loader);
                }
            }
            else
            {
                // With no dependencies there is nothing to wait for, so a newly created main
                // loader starts at once.
                if (isLoad)
                {
                    loader.Load();
                }
            }
        }

        /// <summary>
        /// The default asks the manifest; a null or empty result means the main bundle loads alone.
        /// </summary>
        protected virtual string[] GetDependencies(string assetName)
        {
            return ResourceModule.Manifest.GetAllDependencies(assetName);
        }

        protected virtual string GetDownloadUrl(IResourceModule resourceManager, string assetName, RequestOption option)
        {
            return BytesRequest.DownloadUrl(resourceManager, assetName, option);
        }

        /// <summary>
        /// The loader adds this callback to its asset event after this request's own handler, which
        /// was added in Load. The handler therefore runs first, and then the caller receives the
        /// same event.
        /// </summary>
        public void LoadAsset(LoadAssetCompleteCallback loadAssetCompleteCallback)
        {
            assetCompleteCallback = loadAssetCompleteCallback;
            loader.LoadAsset(assetCompleteCallback);
        }

        /// <summary>
        /// 请求本体完成回调
        /// </summary>
        /// <param name="loader"></param>
        private void RequestCompleteCallback(ILoader loader)
        {
            // The completion and error handlers are removed because another holder's Retain would
            // replay them. The asset handler stays subscribed until the asset loads, and the
            // callback is cleared so it fires once.
            isDone = true;
            this.loader.completeCallback -= RequestCompleteCallback;
            this.loader.errorCallback -= ErrorCallback;
            if (completeCallback != null)
            {
                completeCallback(this);
            }
            completeCallback = null;
        }

        /// <summary>
        /// 请求依赖资源完成
        /// </summary>
        /// <param name="loader"></param>
        private void DependenciesCompleteCallback(ILoader loader)
        {
            // Removing the handler from the finished loader keeps a later Retain on it from
            // counting it twice. For example, with three dependencies the third call raises
            // completeNum to 3 and starts the main download, if this request created it.
            completeNum++;
            loader.completeCallback -= DependenciesCompleteCallback;
            loader.errorCallback -= ErrorCallback;
            if (dependencyNames != null && completeNum >= dependencyNames.Length && isLoad)
            {
                this.loader.Load();
            }
        }

        /// <summary>
        /// 任何加载错误回调
        /// </summary>
        /// <param name="loader"></param>
        /// <param name="error"></param>
        private void ErrorCallback(ILoader loader, string error)
        {
            // The asset of a failed request is never loaded, so the loaders it holds are released
            // here: every dependency, and the main loader when it is the one that failed.
            loader.errorCallback -= ErrorCallback;
            // The loop below also removes the handler from every dependency, so a second failure
            // among them does not call back again.
            this.loader.errorCallback -= ErrorCallback;
            this.error = error;
            isDone = true;
            foreach (KeyValuePair<string, ILoader> item in dependencies)
            {
                item.Value.errorCallback -= ErrorCallback;
                item.Value.Release();
            }
            if (loader == this.loader)
            {
                isRelease = true;
                this.loader.Release();
            }
            // The caller receives the loader that failed, which may be a dependency rather than
            // the main bundle.
            if (errorCallback != null)
            {
                errorCallback(loader, error);
            }
        }

        /// <summary>
        /// 加载资源完成回调
        /// </summary>
        /// <param name="loader"></param>
        private void LoadAssetCompleteCallback(ILoader loader)
        {
            //释放镜像引用
            if (dependencies.Count > 0)
            {
                // Each dependency gives back the retain this request took in Load.
                foreach (KeyValuePair<string, ILoader> item in dependencies)
                {
                    item.Value.Release();
                }
            }
            // The main loader is released once, though the handler runs twice when the caller loads
            // the asset of a shared, finished loader at once.
            if (!isRelease)
            {
                isRelease = true;
                this.loader.Release();
            }
            // Unsubscribing keeps later LoadAsset calls by other requests on the shared loader
            // from running these releases again.
            this.loader.assetCompleteCallback -= LoadAssetCompleteCallback;
            if (assetCompleteCallback != null)
            {
                // Removing the caller's callback does not cancel the call in progress, because a
                // multicast delegate's invocation list is fixed when it is invoked. It only keeps
                // the callback out of later asset loads on the shared loader.
                this.loader.assetCompleteCallback -= assetCompleteCallback;
            }
        }
    }
}

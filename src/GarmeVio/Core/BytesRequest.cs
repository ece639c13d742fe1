/*
 * Fetches a file's raw bytes through a loader shared in the resource module's AllLoader table
 * under the asset name plus option text, creating and starting a WWWLoader when none exists. The
 * request holds one retain on the loader only until the bytes arrive or the download fails. The
 * completion handler takes Bytes, releases the hold and passes the bytes to the caller. The error
 * handler releases the hold and records the message. DownloadUrl also builds addresses for
 * BundleRequest.
 */
using UnityEngine;

namespace GarmeVio.Core
{
    public class BytesRequest : IAssetRequest<byte[]>
    {
        private string assetName;
        private ILoader loader;
        private bool isDone;
        private string error;
        private byte[] bytes;
        private LoadCompleteCallback<byte[]> completeCallback;
        private LoadErrorCallback errorCallback;

        public string AssetName
        {
            get
            {
                return assetName;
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

        public void Load(string assetName, RequestOption option, LoadCompleteCallback<byte[]> callback, LoadErrorCallback errorCallback = null)
        {
            IResourceModule resourceManager = App.Instance.Get<IResourceModule>();
            this.assetName = assetName;
            completeCallback = callback;
            this.errorCallback = errorCallback;
            //加载资源主包
            if (resourceManager.AllLoader.ContainsKey(this.assetName + option.ToString()))
            {
                // Subscribing before Retain lets a loader that has already finished replay its
                // result to this request at once, inside this call.
                loader = resourceManager.AllLoader[this.assetName + option.ToString()];
                loader.completeCallback += RequestCompleteCallback;
                loader.errorCallback += ErrorCallback;
                loader.Retain();
            }
            else
            {
                // A new loader is started immediately; its Load call takes this request's single
                // retain.
                loader = new WWWLoader();
                string downURL = GetDownloadUrl(resourceManager, this.assetName, option);
                loader.Init(downURL, RequestCompleteCallback, ErrorCallback);
                loader.Load();
                resourceManager.AllLoader.Add(this.assetName + option.ToString(), loader);
            }
        }

        protected virtual string GetDownloadUrl(IResourceModule resourceManager, string assetName, RequestOption option)
        {
            return DownloadUrl(resourceManager, assetName, option);
        }

        /// <summary>
        /// The address of a bundle folder file under the option's root; BundleRequest uses it too.
        /// </summary>
        internal static string DownloadUrl(IResourceModule resourceManager, string assetName, RequestOption option)
        {
            // The steps run in a fixed order: the option's root path, then
            // ResourceModule.AssetBundlePath and the asset name joined onto it, then the file
            // protocol added, and finally formatting of the whole string.
            string downURL = resourceManager.GetResourceRootPath(option);
            downURL = FilePathUtil.Combine(downURL, ResourceModule.AssetBundlePath, assetName);
            downURL = FilePathUtil.AddFileProtocol(downURL);
            downURL = FilePathUtil.Format(downURL);
            return downURL;
        }

        /// <summary>
        /// 请求本体完成回调
        /// </summary>
        /// <param name="loader"></param>
        private void RequestCompleteCallback(ILoader loader)
        {
            isDone = true;
            this.loader.completeCallback -= RequestCompleteCallback;
            this.loader.errorCallback -= ErrorCallback;
            // The bytes reference is taken before Release. Unlike BundleRequest, no hold on the
            // loader is kept once the data has arrived.
            bytes = loader.Bytes;
            this.loader.Release();
            if (completeCallback != null)
            {
                completeCallback(bytes);
            }
            // Clearing the callback means the caller is notified only once.
            completeCallback = null;
        }

        /// <summary>
        /// 任何加载错误回调
        /// </summary>
        /// <param name="loader"></param>
        /// <param name="error"></param>
        private void ErrorCallback(ILoader loader, string error)
        {
            // Both handlers are removed so a later Retain on the shared loader does not replay the
            // error here; then this request's hold is given back.
            this.loader.completeCallback -= RequestCompleteCallback;
            this.loader.errorCallback -= ErrorCallback;
            this.loader.Release();
            this.error = error;
            isDone = true;
            if (errorCallback != null)
            {
                errorCallback(loader, error);
            }
        }
    }
}

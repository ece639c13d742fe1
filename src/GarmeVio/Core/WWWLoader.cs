/*
 * Downloads one URL with Unity's WWW in a coroutine on App.Instance and keeps the result, a bundle
 * or raw bytes, for every request that shares the loader. A retain count tracks holders: Load
 * takes the first retain and starts the download. Retain from a later holder replays a finished
 * result, success or error, to the current subscribers at once. LoadAsset loads the bundle's
 * assets after the download and raises the asset event. Unload clears the stored data and unloads
 * the bundle.
 */
using System;
using System.Collections;
using UnityEngine;

namespace GarmeVio.Core
{
    public class WWWLoader : ILoader
    {
        private string url;
        private AssetBundle assetBundle;
        private byte[] bytes;
        private bool isDone;
        private string error;
        private UnityEngine.Object asset;
        /// <summary>
        /// Release only decrements this count and logs when it goes below zero; nothing in this
        /// class unloads when it reaches zero.
        /// </summary>
        private int retainCount;
        /// <summary>
        /// Zeroed on each Retain and after a successful download; otherwise it changes only through
        /// the CreatedTime setter.
        /// </summary>
        private float createdTime;

        /// <summary>
        /// 路径
        /// </summary>
        public string Url
        {
            get
            {
                return url;
            }
        }

        /// <summary>
        /// AssetBundle镜像资源
        /// </summary>
        public AssetBundle Bundle
        {
            get
            {
                return assetBundle;
            }
        }

        /// <summary>
        /// 二进制数据
        /// </summary>
        public byte[] Bytes
        {
            get
            {
                return bytes;
            }
        }

        /// <summary>
        /// 是否完成
        /// </summary>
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

        public UnityEngine.Object Asset
        {
            get
            {
                return asset;
            }
        }

        /// <summary>
        /// 引用数量
        /// </summary>
        public int RetainCount
        {
            get
            {
                return retainCount;
            }
        }

        /// <summary>
        /// 创建时间，当引用大于0时被置零
        /// </summary>
        public float CreatedTime
        {
            get
            {
                return createdTime;
            }
            set
            {
                createdTime = value;
            }
        }

        /// <summary>
        /// C#事件加载回调，不管成功失败都回调
        /// </summary>
        public event LoadCompleteCallback<ILoader> completeCallback;
        public event LoadErrorCallback errorCallback;

        public event LoadAssetCompleteCallback assetCompleteCallback;
        public void Init(string url, LoadCompleteCallback<ILoader> complete, LoadErrorCallback callback)
        {
            // Init resets done and error but does not start a download. The two callbacks are
            // added to the events, alongside any subscribers already there.
            this.url = url;
            this.completeCallback += complete;
            this.errorCallback += callback;
            isDone = false;
            error = string.Empty;
        }

        /// <summary>
        /// 加载
        /// </summary>
        public void Load()
        {
            // The retain is taken before the coroutine starts, so the caller that starts the
            // download counts as the first holder: retainCount goes from 0 to 1.
            Retain();
            App.Instance.StartCoroutine(DoWebRequest());
        }

        public void LoadAsset(LoadAssetCompleteCallback loadAssetCompleteCallback)
        {
            // Each call adds another subscriber and starts another coroutine. Earlier subscribers
            // also hear later asset loads unless they unsubscribe, as BundleRequest does.
            assetCompleteCallback += loadAssetCompleteCallback;
            App.Instance.StartCoroutine(DoLoadAssetAsync());
        }

        /// <summary>
        /// 引用+1
        /// </summary>
        public void Retain()
        {
            createdTime = 0f;
            retainCount++;
            ///直接检查回调
            if (isDone)
            {
                // A non-empty error means the download failed. The replay goes to every current
                // subscriber of the event, not just the new holder, which is why requests
                // unsubscribe after handling a result.
                if (!string.IsNullOrEmpty(error))
                {
                    if (errorCallback != null)
                    {
                        errorCallback(this,error);
                    }
                }
                else if (completeCallback != null)
                {
                    completeCallback(this);
                }
            }
        }

        /// <summary>
        /// 引用-1
        /// </summary>
        public void Release()
        {
            // The decrement happens even past zero, so a count of 0 becomes -1 and stays there
            // after the error is logged.
            if (--retainCount < 0)
            {
                UnityEngine.Debug.LogError(string.Format("Asset[{0}] retainCount < 0", url));
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Unload()
        {
            // Drops every subscriber and resets the count to zero regardless of how many holders
            // remain.
            completeCallback = null;
            errorCallback = null;
            assetCompleteCallback = null;
            retainCount = 0;
            createdTime = 0f;
            bytes = null;
            url = null;
            asset = null;
            error = null;
            if (assetBundle != null)
            {
                // Passing false unloads the bundle itself but leaves assets already loaded from it
                // alive, so Asset objects handed out earlier keep working.
                assetBundle.Unload(false);
            }
        }

        private IEnumerator DoLoadAssetAsync()
        {
            // Asking for assets before the download finishes logs and stops without raising the
            // event; the subscriber just added stays subscribed for a later call.
            if (!isDone)
            {
                UnityEngine.Debug.LogError("This bundle Cannot load because it download incomplete!");
                yield break;
            }
            if (assetBundle != null)
            {
                // Assets load once. A later call reuses the stored asset, and because
                // StartCoroutine runs until the first yield, the event is raised before LoadAsset
                // returns.
                if (asset == null)
                {
                    AssetBundleRequest request = assetBundle.LoadAllAssetsAsync();
                    yield return request;
                    asset = request.asset;
                }
            }
            // The event is also raised when there is no bundle, as for a plain bytes download,
            // with Asset left null.
            if (assetCompleteCallback != null)
            {
                assetCompleteCallback(this);
            }
        }
        /// <summary>
        /// WWW请求网络资源
        /// </summary>
        private IEnumerator DoWebRequest()
        {
            using (WWW request = new WWW(url))
            {
                yield return request;
                // A failure counts as done too, so Retain replays the error to later holders.
                if (!string.IsNullOrEmpty(request.error))
                {
                    isDone = true;
                    error = string.Format("WWW[{0}] Error:{1}", url, request.error);
                    UnityEngine.Debug.LogError(error);
                    if (errorCallback != null)
                    {
                        errorCallback(this,error);
                    }
                    yield break;
                }

                createdTime = 0f;
                isDone = true;
                // A response that is not a bundle is still accepted when it has bytes; only an
                // empty body is treated as an error, and it is marked done so Retain replays it.
                if (request.assetBundle == null)
                {
                    if (request.bytes == null || request.bytes.Length == 0)
                    {
                        error = string.Format("WWW[{0}] Error:{1}", url, "data is null.");
                        UnityEngine.Debug.LogError(error);
                        if (errorCallback != null)
                        {
                            errorCallback(this,error);
                        }
                        yield break;
                    }
                }
                // For a response that is not a bundle, Bundle stays null and only Bytes is kept.
                assetBundle = request.assetBundle;
                bytes = request.bytes;
                if (completeCallback != null)
                {
                    completeCallback(this);
                }

            }
        }
    }

}

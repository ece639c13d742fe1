using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GarmeVio.Core
{
    /// <summary>
    /// A part of the framework that App initialises, starts, updates and disables.
    /// </summary>
    public interface IModule
    {
        float InitProgress { get; }
        string ProgressDesc { get; }
        string ModuleName { get; }
        IEnumerator Init();
        void Start();
        void Update();
        void Disable();
    }

    /// <summary>
    /// The module that copies, finds and loads resource bundles.
    /// </summary>
    public interface IResourceModule : IModule
    {
        Dictionary<string, ILoader> AllLoader { get; }
        string GetResourceRootPath(RequestOption option);
        IAssetRequest<BundleRequest> Load(string assetName, LoadCompleteCallback<BundleRequest> callback);
    }

    /// <summary>
    /// The order of a module's Init; lower runs first.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class PriorityAttribute : Attribute
    {
        public readonly int Priority;

        public PriorityAttribute(int priority)
        {
            Priority = priority;
        }
    }

    /// <summary>
    /// One download shared by the requests that retain it.
    /// </summary>
    public interface ILoader
    {
        string Url { get; }
        AssetBundle Bundle { get; }
        byte[] Bytes { get; }
        bool IsDone { get; }
        string Error { get; }
        UnityEngine.Object Asset { get; }
        int RetainCount { get; }
        float CreatedTime { get; set; }
        event LoadCompleteCallback<ILoader> completeCallback;
        event LoadErrorCallback errorCallback;
        event LoadAssetCompleteCallback assetCompleteCallback;
        void Init(string url, LoadCompleteCallback<ILoader> complete, LoadErrorCallback callback);
        void Load();
        void LoadAsset(LoadAssetCompleteCallback loadAssetCompleteCallback);
        void Retain();
        void Release();
        void Unload();
    }

    /// <summary>
    /// What every request for an asset tells its caller.
    /// </summary>
    public interface IAssetRequest<T>
    {
        string AssetName { get; }
        bool IsDone { get; }
        string Error { get; }
    }

    public delegate void LoadCompleteCallback<T>(T result);
    public delegate void LoadErrorCallback(ILoader loader, string error);
    public delegate void LoadAssetCompleteCallback(ILoader loader);

    /// <summary>
    /// Where a request reads from: persistent data, streaming assets or the server.
    /// </summary>
    public enum RequestOption
    {
        Local,
        Stream,
        Server
    }
}

/*
 * Logs the module name on Init, Start and Disable, and returns no request from Load.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GarmeVio.Core
{
    /// <summary>
    /// EditorResourceModule 编辑器环境下的资源管理模块
    /// </summary>
    public class EditorResourceModule
    {
        private float initProgress = 0.0f;

        public float InitProgress
        {
            get
            {
                return initProgress;
            }
        }

        public string ModuleName
        {
            get
            {
                return "Editor资源管理模块";
            }
        }

        [Priority(0)]
        public IEnumerator Init()
        {
            Debug.Log(ModuleName+"Init");
            yield break;
        }

        public void Start()
        {
            Debug.Log(ModuleName+"Start");
        }

        public void Disable()
        {
            Debug.Log(ModuleName+"Disable");
        }

        /// <summary>
        /// Returns null and ignores both arguments, so the callback is never invoked and callers
        /// get a null request.
        /// </summary>
        public IAssetRequest<ILoader> Load(string assetName, LoadCompleteCallback<ILoader> callback)
        {
             return null;
        }
    }
}

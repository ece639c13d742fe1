namespace GarmeVio.Core
{
    /// <summary>
    /// A BundleRequest for a whole address of a Utage bundle. Its dependencies come from the Utage
    /// manifest once loaded (none before), named relative to the Utage storage root.
    /// </summary>
    public class UtageBundleRequest : BundleRequest
    {
        public void Load(string url, RequestOption option)
        {
            Load(url, option, null);
        }

        protected override string[] GetDependencies(string assetName)
        {
            if (ResourceModule.UtageAssetBundleManifest == null)
            {
                return null;
            }
            // The manifest names bundles relative to the storage root, so the root is cut off.
            string root = FilePathUtil.Format(ResourceModule.GetDynamicStrageRoot()).TrimEnd('/') + "/";
            string name = FilePathUtil.Format(assetName);
            return ResourceModule.UtageAssetBundleManifest.GetAllDependencies(name.StartsWith(root) ? name.Substring(root.Length) : name);
        }

        protected override string GetDownloadUrl(IResourceModule resourceManager, string assetName, RequestOption option)
        {
            // The request's own address is used whole; a dependency is a name under the root.
            if (assetName == AssetName)
            {
                return assetName;
            }
            return FilePathUtil.Format(FilePathUtil.Combine(ResourceModule.GetDynamicStrageRoot(), assetName));
        }
    }
}

namespace GarmeVio.Core
{
    /// <summary>
    /// A BytesRequest for a whole address, as Utage's copy from streaming assets uses it.
    /// </summary>
    public class UtageBytesRequest : BytesRequest
    {
        protected override string GetDownloadUrl(IResourceModule resourceManager, string assetName, RequestOption option)
        {
            return assetName;
        }
    }
}

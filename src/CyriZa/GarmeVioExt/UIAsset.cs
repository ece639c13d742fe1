namespace CyriZa.GarmeVioExt
{
    /// <summary>
    /// Names the UI windows share with the scenario.
    /// </summary>
    public static class UIAsset
    {
        // The scenario parameter a window reads its setup from and writes its result to.
        public static string paramJson = "paramJson";
    }
}

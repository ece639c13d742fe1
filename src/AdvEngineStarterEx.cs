using System.Collections;
using GarmeVio.Core;
using Utage;

/// <summary>
/// This game's Utage starter: makes itself and its engine known to ResourceModule, and loads the
/// engine by copying the Utage bundles and then loading their manifest.
/// </summary>
public class AdvEngineStarterEx : AdvEngineStarter
{
    void Awake()
    {
        ResourceModule.engineStarter = this;
        ResourceModule.engine = Engine;
    }

    public override void LoadEngine()
    {
        StartCoroutine(DoLoadEngine());
    }

    IEnumerator DoLoadEngine()
    {
        ResourceModule resourceModule = App.Instance.Get<ResourceModule>();
        // The copy shares the App's loaders and ends by unloading them all, so it waits until the
        // App's own copy and manifest load are done.
        while (resourceModule.InitProgress < 1)
        {
            yield return null;
        }
        yield return resourceModule.DoUpdataUtage(null, resourceModule.LoadUtageAssetManifest);
    }
}

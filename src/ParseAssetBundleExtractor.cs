/*
 * Downloads asset bundles one at a time from a queue. The downloads are driven by the shared
 * MonoBehaviour's Update event, which the constructor subscribes to. Each bundle is loaded from
 * Unity's cache or downloaded at its version. Its main asset is added to
 * Closet.ItemNameToGameObjectMap under the asset name. A failed download is queued again with a
 * higher attempt count. When a download finishes with the queue empty, the monster's parts are
 * refreshed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ParseAssetBundleExtractor {

	public ParseAssetBundleExtractor()
	{
		GlobalDispatcher.SharedMonoBehavior.Update += Update;
	}

	/// <summary>
	/// Set when a download starts and cleared once the request is done, so Update starts at most
	/// one coroutine at a time.
	/// </summary>
	private bool CurrentlyDownloading;
    private readonly Queue<AssetBundleMetadata> DownloadQueue = new Queue<AssetBundleMetadata>();
    private const int MaxDownloadAttempt = 10;

    public struct AssetBundleMetadata
    {
        public string ParseURL;
        public string AssetName;
        public int Version;
        public int DownloadAttempts;
    }

    public void AddToDownloadQueue(string parseURL, string assetName, int version, int downloadAttempts)
    {
        AssetBundleMetadata newAssetMetadata;
		newAssetMetadata.ParseURL = parseURL;
		newAssetMetadata.AssetName = assetName;
		newAssetMetadata.Version = version;
		newAssetMetadata.DownloadAttempts = downloadAttempts;

        // Entries with 10 or more attempts are dropped without a log. A bundle first queued at 0
        // attempts is tried 10 times, and the tenth failure raises the count to 10.
        if (downloadAttempts < MaxDownloadAttempt)
        {
            DownloadQueue.Enqueue(newAssetMetadata);
        }
    }

    void Update()
    {

        if (DownloadQueue.Count > 0 && !CurrentlyDownloading)
        {
            CurrentlyDownloading = true;
            GlobalDispatcher.SharedMonoBehavior.StartCoroutine(DownloadAndCache(DownloadQueue.Dequeue()));
        }
    }

    IEnumerator DownloadAndCache(AssetBundleMetadata assetObj)
    {
        // The loop waits until Unity's cache is ready before a cached load is requested.
        while (!Caching.ready)
            yield return null;
        // Wait until the bundle is downloaded, the 'using' pattern ensures that
        // the memory used by the WWW object is reclaimed when no longer in use

        using (WWW www = WWW.LoadFromCacheOrDownload(assetObj.ParseURL, assetObj.Version))
        {
          
            yield return www;

            if (www.isDone)
            {
                CurrentlyDownloading = false;
            }
            else
            {
                Debug.LogWarning("How the hell did we get here?");
            }
            if (www.error != null)
            {
                Debug.LogWarning("Failed to Download  Parse URL - " + assetObj.ParseURL);
                assetObj.DownloadAttempts++;
                AddToDownloadQueue(assetObj.ParseURL, assetObj.AssetName, assetObj.Version, assetObj.DownloadAttempts);
                // The retry is queued before the throw, which ends this coroutine; leaving the
                // using block disposes the request.
                throw new System.Exception("WWW download had an error:" + www.error);
            }
            
      
            AssetBundle assetBundle = www.assetBundle;
            if (assetBundle != null)
            {
                GameObject mainAsset = assetBundle.mainAsset as GameObject;

				// The first asset stored under a name wins; later bundles with the same name are
				// not stored.
				if (!Closet.ItemNameToGameObjectMap.ContainsKey(assetObj.AssetName))
                {
					Closet.ItemNameToGameObjectMap.Add(assetObj.AssetName, mainAsset);
                }

                // Unloading with false frees the bundle's data while keeping the already loaded
                // main asset usable.
                assetBundle.Unload(false);
            }
            else
            {
                Debug.LogWarning("Asset Bundle could not be retrieved: " + assetObj.AssetName);
            }

            if (DownloadQueue.Count == 0) {
                GlobalDispatcher.monster.to.doRefreshParts();
            }

            www.Dispose(); // Clear the www object from memmory now that we have our disturbingly terrifying product!
        }
    }
}

using UnityEngine;
using System;
using System.Xml;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using SevenZip.Compression.LZMA;
using Ionic.Zlib;

public static class AssetBundleDownloader {
	private const long ERROR_HANDLE_DISK_FULL = 39L;
	private const long ERROR_DISK_FULL = 112L;
	public static string LOCAL_ASSET_BUNDLE_PATH = null;
	public static string LOCAL_ASSET_BUNDLE_FTUE_COPY_PATH = null;
	public static string LOCAL_ASSET_BUNDLE_WITH_BUILD_POOL_PATH = null;
	public static string LOCAL_ASSET_BUNDLE_WITH_DEVICE_PATH = null;
	public static string LOCAL_ASSET_BUNDLE_WITH_DEVICE_COMPRESSION_PATH = null;
	public static string LOCAL_ASSET_BUNDLE_WITH_QUALITY_PATH = null;
	public static string REMOTE_ASSET_BUNDLE_PATH = null;
	public static string REMOTE_ASSET_BUNDLE_WITH_BUILD_POOL_PATH = null;
	public static string REMOTE_ASSET_BUNDLE_WITH_DEVICE_PATH = null;
	public static string REMOTE_ASSET_BUNDLE_WITH_DEVICE_COMPRESSION_PATH = null;
	public static string REMOTE_ASSET_BUNDLE_WITH_QUALITY_PATH = null;
	public static string LOCAL_XML_PATH = null;
	public static string LOCAL_BXML_PATH = null;
	public static string REMOTE_GZ_PATH_FORMAT = null;
	public static string REMOTE_VERSION = null;
	private static int progress = 0;
	
	// should never be reset except in testing, should always be set to 
	// false by default
	public static bool StrictDeletion = false;
	
	// used to pause asset bundle download progress
	public static bool pauseBundleDownload = false;
	public static object AssetIndexLock = new object();
	
	// used to track whether the app is terminating and added to shutdown routine
	private static bool terminateBundleDownload = false;
	
	private static CALLALIOThreadPool pool = null;
	
	// --- A pool of lzma decoders that isolates the lzma decoder from garbage collection ---
	private static ReleasePool<LZMADecoderStream> lzmaPool = null;
	
	public static string AssetBundleCommitHash = "MANUAL";
	public static string AssetBundleCodeBranch = "MANUAL";
	public static DateTime AssetBundleTimeStamp = new DateTime();
	
	// List of bundles that need to be upgraded
	public static Dictionary<AssetBundleModel, string> BundlesToUpgrade = new Dictionary<AssetBundleModel, string>();
	
	// Callback for bundles being loaded without waiting, i.e. preloading.
	private static Action BundleFinishAction = null;
	
	/// <summary>
	/// Reads the first line containing "asset_bundle_version" and returns the text between the next
	/// two quotes. For example, asset_bundle_version="abc123" gives "abc123". Returns empty when
	/// the file is missing, unreadable or has no such value.
	/// </summary>
	public static string CURRENT_VERSION {
		get {
			string toReturn = string.Empty;
		
			if (!File.Exists(LOCAL_XML_PATH))
			{
				return toReturn;
			}

			try
			{
				using (StreamReader reader = new StreamReader(LOCAL_XML_PATH))
				{
					string line = null;

					while ((line = reader.ReadLine()) != null)
					{
						int idx = line.IndexOf("asset_bundle_version", StringComparison.Ordinal);
						if(idx > 0)
						{
							int startIdx = line.IndexOf('"', idx + 1);
							int endIdx = line.IndexOf('"', startIdx + 1);

							// IndexOf returns -1 when a quote is missing; then the value stays
							// empty.
							if (startIdx > 0 && endIdx > 0)
							{
								toReturn = line.Substring(startIdx + 1, endIdx - startIdx - 1);
							}

							break;
						}
					}
				}

				return toReturn;
			}
			catch
			{
				return toReturn;
			}
		}
	}
	
	public static int Progress { 
		get { 
			return progress; 
		} 
	}
	
	public static int Overall { get; private set; }

	// must be public so main thread can read screen status
	public static State Status { get; set; }
	
	public static bool StarterAssetsComplete { get; private set; }
	
	/// <summary>
	/// Returns early while an update runs, so paths are not rebuilt under a running download.
	/// </summary>
	public static void Initialize() {
		if (Status == State.Communicating ||
			Status == State.Downloading ||
			Status == State.Verifying) {
			DBG.Log("Skipping AssetBundleDownloader initialization. Already updating bundles.");
			return;
		}
		
		if (lzmaPool == null) {
			// Created once and kept across Initialize calls.
			lzmaPool = new ReleasePool<LZMADecoderStream>(() => { return new LZMADecoderStream((SevenZip.Compression.LZMA.Decoder)null, GlobalVars.BundleDownloadDataPreviewSize); }, null, null); 
		}
		
		// Local paths use the platform separator and remote paths use '/'. Local is
		// <persistent>AssetBundles/<branch>/<target>/[<compression>/ on Android]<quality>/.
		LOCAL_ASSET_BUNDLE_PATH = IOUtil.PersistentDataPath.Replace('/', Path.DirectorySeparatorChar) + "AssetBundles" + Path.DirectorySeparatorChar;
		// REMOTE_ASSET_BUNDLE_PATH is structured differently from LOCAL_ASSET_BUNDLE_PATH on purpose
		REMOTE_ASSET_BUNDLE_PATH = "AssetBundles/";
		
		LOCAL_ASSET_BUNDLE_FTUE_COPY_PATH = LOCAL_ASSET_BUNDLE_PATH + "FTUE/";
		
		LOCAL_ASSET_BUNDLE_WITH_BUILD_POOL_PATH = LOCAL_ASSET_BUNDLE_PATH + Main.GetInstance().buildVersion.AssetBundlesBranch + Path.DirectorySeparatorChar;
		REMOTE_ASSET_BUNDLE_WITH_BUILD_POOL_PATH = REMOTE_ASSET_BUNDLE_PATH + Main.GetInstance().buildVersion.AssetBundlesBranch + '/';
		
		LOCAL_ASSET_BUNDLE_WITH_DEVICE_COMPRESSION_PATH = LOCAL_ASSET_BUNDLE_WITH_BUILD_POOL_PATH + Application.platform.ToBuildTargetString() + Path.DirectorySeparatorChar;
		REMOTE_ASSET_BUNDLE_WITH_DEVICE_COMPRESSION_PATH = REMOTE_ASSET_BUNDLE_WITH_BUILD_POOL_PATH + Application.platform.ToBuildTargetString() + '/';
		
		REMOTE_GZ_PATH_FORMAT = "AssetBundles/" + Main.GetInstance().buildVersion.AssetBundlesBranch + '/' + Application.platform.ToBuildTargetString() + '/';

		if (Application.platform == RuntimePlatform.Android) {
			LOCAL_ASSET_BUNDLE_WITH_DEVICE_COMPRESSION_PATH = LOCAL_ASSET_BUNDLE_WITH_DEVICE_COMPRESSION_PATH + ScalabilityMgr.GetDeviceCompression().ToString() + Path.DirectorySeparatorChar;
			REMOTE_ASSET_BUNDLE_WITH_DEVICE_COMPRESSION_PATH = REMOTE_ASSET_BUNDLE_WITH_DEVICE_COMPRESSION_PATH + ScalabilityMgr.GetDeviceCompression().ToString() + '/';
			REMOTE_GZ_PATH_FORMAT = REMOTE_GZ_PATH_FORMAT + ScalabilityMgr.GetDeviceCompression().ToString() + '/';
		}
		// {0} is filled with REMOTE_VERSION when the index is downloaded.
		REMOTE_GZ_PATH_FORMAT += "AssetBundles_{0}.xml.gz";
		
		LOCAL_ASSET_BUNDLE_WITH_QUALITY_PATH = LOCAL_ASSET_BUNDLE_WITH_DEVICE_COMPRESSION_PATH + ScalabilityMgr.GetAssetQuality() + Path.DirectorySeparatorChar;
		REMOTE_ASSET_BUNDLE_WITH_QUALITY_PATH = REMOTE_ASSET_BUNDLE_WITH_DEVICE_COMPRESSION_PATH + ScalabilityMgr.GetAssetQuality() + '/'; 
		
		LOCAL_XML_PATH = LOCAL_ASSET_BUNDLE_WITH_DEVICE_COMPRESSION_PATH + "AssetBundles.xml";
		LOCAL_BXML_PATH= LOCAL_XML_PATH.Replace(".xml", ".bxml");
		
		// Equal paths mean ".xml" was not found, and the binary index would overwrite the text
		// index.
		if(LOCAL_XML_PATH == LOCAL_BXML_PATH)
		{
			DBG.Log("Error Generating Asset Bundle .bxml path: " + LOCAL_BXML_PATH, DBG.LogSeverity.ERROR);
		}
		
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			REMOTE_VERSION = GlobalVars.ASSET_BUNDLE_INDEX_HASH_IPHONE;
		}
		else if (Application.platform == RuntimePlatform.Android) {
			switch (ScalabilityMgr.GetDeviceCompression()) {
				case ScalabilityMgr.CompressionType.ATC:   REMOTE_VERSION = GlobalVars.ASSET_BUNDLE_INDEX_HASH_ANDROID_ATC; break;
				case ScalabilityMgr.CompressionType.DXT:   REMOTE_VERSION = GlobalVars.ASSET_BUNDLE_INDEX_HASH_ANDROID_DXT; break;
				case ScalabilityMgr.CompressionType.ETC:   REMOTE_VERSION = GlobalVars.ASSET_BUNDLE_INDEX_HASH_ANDROID_ETC; break;
				case ScalabilityMgr.CompressionType.PVRTC: REMOTE_VERSION = GlobalVars.ASSET_BUNDLE_INDEX_HASH_ANDROID_PVRTC; break;
			}
		}
		else {
			REMOTE_VERSION = GlobalVars.ASSET_BUNDLE_INDEX_HASH_WEBPLAYER;
		}
		
		StarterAssetsComplete = false;
		Status = State.Idle;
		StrictDeletion = false;
		
		AssetBundleCache.Initialize();
		FTUEAssetBundleCache.Initialize();
	}
	
	public static void LoadFromCacheOrDownload(Action onSuccess, Action<Error, System.Exception> onFailure) 
	{
		if (Status == State.Communicating || Status == State.Downloading || Status == State.Verifying) 
		{
			DBG.Log("Already updating bundles");
			return;
		}
		
		Status = State.Communicating;
			
		double startTime = PrintProfiler.GetTime();
		// With no bundle folder or no local index, everything for this device and compression is
		// deleted and fetched again.
		if(!Directory.Exists(LOCAL_ASSET_BUNDLE_PATH) || !File.Exists(LOCAL_XML_PATH))
		{
			WipeAndDownloadEverything(
				() => {
					DBG.Log(String.Format("Updated bundles: {0:N3}s", PrintProfiler.GetTime() - startTime));
					Status = State.Complete;

					// Status is set on the background thread. The caller's callbacks always run on
					// the main thread.
					MainThreadQueue.Enqueue(onSuccess);
				},
				(Error error, System.Exception exception) => {
					DBG.Log(String.Format("Failed to update bundles: {0:N3}s", PrintProfiler.GetTime() - startTime));
					Status = State.Error;

					MainThreadQueue.Enqueue(() => onFailure(error, exception));
				}
			);
		}
		else
		{
			LoadFromCacheOrDownloadInternal(
				() => {
					DBG.Log(String.Format("Updated bundles: {0:N3}s", PrintProfiler.GetTime() - startTime));
					Status = State.Complete;

					MainThreadQueue.Enqueue(onSuccess);
				},
				(Error error, System.Exception exception) => {
					DBG.Log(String.Format("Failed to update bundles: {0:N3}s", PrintProfiler.GetTime() - startTime));
					Status = State.Error;
	
					MainThreadQueue.Enqueue(() => onFailure(error, exception));
				}
			);
		}
	}

    public static void OnApplicationQuit() {
	    terminateBundleDownload = true;
	}
	
	private static void WipeAndDownloadEverything(Action onSuccess, Action<Error, System.Exception> onFailure) {
		if(Directory.Exists(LOCAL_ASSET_BUNDLE_WITH_DEVICE_COMPRESSION_PATH))
		{
			try {
				// This directory also holds the index files, so the next step always downloads a
				// fresh index.
				Directory.Delete(LOCAL_ASSET_BUNDLE_WITH_DEVICE_COMPRESSION_PATH, true);
			}
			catch(System.Exception ex) {
				DBG.Log("Unable to delete " + LOCAL_ASSET_BUNDLE_WITH_DEVICE_COMPRESSION_PATH + "\n\n" + ex, DBG.LogSeverity.ERROR);
				onFailure(Error.FAILED_TO_NUKE_ASSET_BUNDLES, ex);
				return;
			}
		}
		
		AssetBundleCache.Initialize();
		LoadFromCacheOrDownloadInternal(onSuccess, onFailure);
	}
	
	private static void LoadFromCacheOrDownloadInternal(Action onSuccess, Action<Error, System.Exception> onFailure) {
		LoadFromCacheOrDownloadInternalAsync(onSuccess, onFailure);
	}
	
	private static void LoadFromCacheOrDownloadInternalAsync(Action onSuccess, Action<Error, System.Exception> onFailure) {
		try {			
			Action backgroundWork = () => {
				using (PrintProfileNamedScope scope2 = new PrintProfileNamedScope("AssetBundleLoadThread")) {
					List<AssetBundleModel> remoteBundles;
					// Index download, parsing, deletion, upgrades and mapping run under
					// AssetIndexLock. Bundle downloads run outside it.
					lock (AssetIndexLock) {
						Main.AssetSource assetSource = Main.HandleAssetGeneration;

						switch (assetSource) {
							case Main.AssetSource.Config:
								break;
							case Main.AssetSource.Skip:
								// do nothing at all and cache must be current
								break;
							case Main.AssetSource.Latest:
								REMOTE_VERSION = Main.GetInstance().AssetHashFromServer;
								break;
						}

						// The index is fetched only when the wanted version differs from the one
						// in the local XML. Skip always uses the local files as they are.
						if (assetSource != Main.AssetSource.Skip && REMOTE_VERSION != CURRENT_VERSION)
						{
							Exception exception = DownloadIndexFile(CALLALIOTransferUtility.Server.CDN);

							if (exception != null)
							{
								onFailure(AssetBundleDownloader.Error.FAILED_TO_DOWNLOAD_REMOTE_XML, exception);
								return;
							}
						}

						BXmlDocument document;
						AssetBundleDownloader.Error error;
						Exception assetBundleIndexException = AssetBundleXMLParser.ParseIndexMetaData(out document, out error);

						if (assetBundleIndexException != null)
						{
							onFailure(error, assetBundleIndexException);
							return;
						}

						Exception remoteAssetBundleParseException = AssetBundleXMLParser.GetAssetBundleModelsFromXml(document.Root, out remoteBundles);

						if (remoteAssetBundleParseException != null)
						{
							onFailure(Error.FAILED_TO_PARSE_REMOTE_XML, remoteAssetBundleParseException);
							return;
						}
						SendDbatLogs(remoteBundles);
						BundlesToUpgrade = DeleteNonIndexedFiles(remoteBundles);
						if (GlobalVars.ForceImmediateBundleUpgrade && BundlesToUpgrade.Count > 0) {
							UpgradeAllBundles();
						}
						if (GlobalVars.SendBundleUpgradeProgressLogs) {
							Util.ForceSplunkLog("[Bundles] remainingBundlesToUpgrade=" + BundlesToUpgrade.Count, false, DBG.LogSeverity.INFO);
						}
						
						UpdateCacheFormat(remoteBundles);
						AssetBundleLoader.MapAssetBundleModels(remoteBundles);
					}
					
					List<AssetBundleModel> bundlesToDownload = GetBundlesToDownload(remoteBundles);
					if (bundlesToDownload.Count == 0) {
						onSuccess();
						return;
					}
					
					Status = State.Downloading;
					
					// FIRST PASS:
					// Make sure that the required starter bundles are available
					// before letting the game continue
					List<AssetBundleModel> starterBundlesToDownload;
					List<AssetBundleModel> remainingBundlesToDownload;
					
					PickStarterAssets(bundlesToDownload, out starterBundlesToDownload, out remainingBundlesToDownload);
					
					// Overall and progress are reset for each pass, so Progress/Overall describe
					// the current pass only.
					Overall = starterBundlesToDownload.Count;
					progress = 0;
					bool success = WaitForThreadedDownload(starterBundlesToDownload, onFailure);
						
					// Remaining bundles are fetched only after every starter bundle succeeded.
					if(success)
					{	
						// SECOND PASS
						// Download the rest of bundles
						StarterAssetsComplete = true;
						Overall = remainingBundlesToDownload.Count;
						progress = 0;
						
						success = WaitForThreadedDownload(remainingBundlesToDownload, onFailure);
					}
				
					// Pooled decoders are released after both passes, whether or not they
					// succeeded.
					lzmaPool.ReleaseFreeObjects();
					
					if(success)
					{
						onSuccess();
					}
					
				} // scope2
			}; // backgroundWork
			
			// A background thread does not keep the process alive on quit. An exception inside the
			// work is reported through onFailure, as one before the thread starts is.
			Thread backgroundThread = new Thread(() => {
				try {
					backgroundWork();
				}
				catch (System.Exception e) {
					onFailure(Error.UNKNOWN, e);
				}
			})
			{
				IsBackground = true
			};
			
			backgroundThread.Start();
		}
		catch (System.Exception e) {
			onFailure(Error.UNKNOWN, e);
		}
	}
	
	//Not Currently Updated for HD/SD assets
	private static void LoadFromCacheOrDownloadInternalBlocking(Action onSuccess, Action<Error, System.Exception> onFailure) {
		try {
			ScopeProfiler scope = new ScopeProfiler("AssetBundleLoadThread", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud);
			try {
				Main.AssetSource assetSource = Main.HandleAssetGeneration;

				switch (assetSource)
				{
					case Main.AssetSource.Config:
						break;

					case Main.AssetSource.Skip:
						// do nothing at all and cache must be current
						break;

					case Main.AssetSource.Latest:
						REMOTE_VERSION = Main.GetInstance().AssetHashFromServer;
						break;
				}

				if (assetSource != Main.AssetSource.Skip && REMOTE_VERSION != CURRENT_VERSION)
				{
					Exception exception = DownloadIndexFile(CALLALIOTransferUtility.Server.CDN);

					if (exception != null)
					{
						onFailure(Error.FAILED_TO_DOWNLOAD_REMOTE_XML, exception);
						return;
					}
				}

				BXmlDocument document;
				Error error;
				Exception assetBundleIndexException = AssetBundleXMLParser.ParseIndexMetaData(out document, out error);

				if (assetBundleIndexException != null)
				{
					onFailure(error, assetBundleIndexException);
					return;
				}

				List<AssetBundleModel> remoteBundles;
				Exception remoteAssetBundleParseException = AssetBundleXMLParser.GetAssetBundleModelsFromXml(document.Root, out remoteBundles);
		
				if (remoteAssetBundleParseException != null)
				{
					onFailure(Error.FAILED_TO_PARSE_REMOTE_XML, remoteAssetBundleParseException);
					return;
				}
				
				SendDbatLogs(remoteBundles);
				BundlesToUpgrade = DeleteNonIndexedFiles(remoteBundles);
				
				if (GlobalVars.ForceImmediateBundleUpgrade && BundlesToUpgrade.Count > 0) {
					UpgradeAllBundles();
				}
				else {
					Util.ForceSplunkLog("[Bundles] remainingBundlesToUpgrade=" + BundlesToUpgrade.Count, false, DBG.LogSeverity.SEVERE);
				}
				
				UpdateCacheFormat(remoteBundles);
				AssetBundleLoader.MapAssetBundleModels(remoteBundles);
				
				AssetBundleModel[] bundlesToDownload = GetBundlesToDownload(remoteBundles).ToArray();
				
				if (bundlesToDownload.Length == 0)
				{
					onSuccess();
					return;
				}
						
				Status = State.Downloading;
				
				BundleFinishAction = onSuccess; // Save the complete handler
				
				Overall = bundlesToDownload.Length;
				progress = 0;
				
				// move off thread and confirm that we still need to be communicating
				MainThreadQueue.Enqueue(() => Main.GetInstance().StartCoroutine(WaitForCoroutineDownload(bundlesToDownload, onFailure)));
				
			}
			finally {
				scope.Dispose();
			}
		}
		catch (System.Exception e) {
			onFailure(Error.UNKNOWN, e);
		}
	}
	
	private static void SendDbatLogs(List<AssetBundleModel> bundles) 
	{
	}

	private static System.Collections.IEnumerator WaitForCoroutineDownload(AssetBundleModel[] bundlesToDownload, Action<Error, System.Exception> onFailure) {
		ScopeProfiler scopeProfiler = new ScopeProfiler("WaitForCoroutineDownload", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud);
		try{
			// start normal bundle downloading thingy
			for (int i = 0; i < bundlesToDownload.Length; i++)
			{
				int index = i;

				// Yields before each bundle, so one bundle is downloaded per frame.
				yield return null;
				
				ScopeProfiler scope = new ScopeProfiler("DownloadAssetBundle", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud);
				try {
					DownloadAssetBundle(bundlesToDownload[index], index, bundlesToDownload.Length, onFailure, true);
				}
				finally {
					scope.Dispose();
				}
			}
			
			// Save only once to minimize main thread hitching
			AssetBundleCache.Save();
					
			StarterAssetsComplete = true;
			lzmaPool.ReleaseFreeObjects();
			// BundleFinishAction must be set before this coroutine starts.
			BundleFinishAction(); // Execute the complete handler.
		}
		finally{
			scopeProfiler.Dispose();
		}
	}
	
	private static bool WaitForThreadedDownload(List<AssetBundleModel> bundlesToDownload, Action<Error, System.Exception> onFailure) {
		if(bundlesToDownload.Count == 0 || terminateBundleDownload)
		{
			// we fail fast, only error state is when this is set for app shut-down
			return true;
		}
		
		bool failed = false;
		// Low-end devices use the SD thread limit, the others the HD limit.
		int threadCount = ScalabilityMgr.IsLowEndDevice() ? GlobalVars.MaxBundleDownloadThreadsSD : GlobalVars.MaxBundleDownloadThreadsHD;
		CALLALIOThreadPool pool = AssetBundleDownloader.pool = new CALLALIOThreadPool(threadCount);
		
		try {
			for(int i = 0; i < bundlesToDownload.Count; i++) {			
				int closureIndex = i;
				AssetBundleModel closureBundle = bundlesToDownload[closureIndex];
				
				Action action = () => {
					// After a failure or on quit, queued actions still run but skip their
					// download, so the batch drains quickly.
					if(!terminateBundleDownload && !failed) {
						while(pauseBundleDownload)
						{
							// While paused, each worker thread waits in one-second sleeps.
							System.Threading.Thread.Sleep(1000);
						}
						
						DownloadResult result = DownloadAssetBundle(closureBundle, closureIndex, bundlesToDownload.Count, onFailure, false);
						if(!result.Success) {
							// here to abort remaining on first failure attempt.
							failed = true;
						}
					}
				};
				
				pool.Enqueue(action);
			}
			
			// Start downloading asset bundles.
			pool.Start();
			
			// Wait for the download batch to finish.
			pool.Wait(100);
			
			// Save only once to minimize main thread hitching
			AssetBundleCache.Save();
		}
		finally {
			if(pool != null)
			{
				pool.Dispose();
			}
		}
		
	    AssetBundleDownloader.pool = null;
		return !failed;
	}

	/// <summary>
	/// Runs on pool threads or the main thread. The decoder's counters and preview are read before
	/// Release, which takes it by reference.
	/// </summary>
	private static DownloadResult DownloadAssetBundle(AssetBundleModel bundle, int index, int bundleCount, Action<Error, System.Exception> onFailure, bool enableProfiling) {
		double startTime = PrintProfiler.GetTime();
		
		int downloadedBytes = 0;
		int processedBytes = 0;
		string dataPreview = null;
		
		long bytesTransferred = 0;
		
		LZMADecoderStream decompressor = lzmaPool.Acquire();
		
		Exception error = bundle.DownloadUniWeb(decompressor, enableProfiling, ref bytesTransferred);
		
		downloadedBytes = decompressor.DownloadedBytes;
		processedBytes = decompressor.ProcessedBytes;
		
		if(error != null) {
			dataPreview = Convert.ToBase64String(decompressor.DataPreview);
		}
		
		lzmaPool.Release(ref decompressor);
		
		if (error == null)
		{
			// Atomic because several pool threads count at once.
			Interlocked.Increment(ref progress);

			// output download speed
			double rate = 0;
			double deltaTime = PrintProfiler.GetTime() - startTime;
			if (deltaTime > 0)
			{
				// KiB per second. For example, 2,097,152 bytes in 2 s gives 1024 K/sec.
				rate = bytesTransferred / (1024 * deltaTime);
			}
			DBG.Log(string.Format("GOT {0}/{1}: {2:N0} byte(s) in {3:N3}s [{4:N3} K/sec] for {5}", index, bundleCount, bytesTransferred, deltaTime, rate, bundle.RemotePath));
			
			DownloadResult result;
			result.Success = true;
			result.DownloadSize = downloadedBytes;
			result.Duration = bundle.DownloadTimeSeconds;
			
			return result;
		}
		
		string message = String.Format(
			"error=bundle_download_failure, bundleName={0}, cdn={1}, bundleIdx={2}, totalBundles={3}, bytesReceived={4}, bytesProcessed={5}, dataPreview={6}, stackTrace={7}", 
			bundle.RemotePath,
			CALLALIOTransferUtility.DefaultCdnIdx,
			index,
			bundleCount,
			downloadedBytes,
			processedBytes,
			dataPreview,
			error.ToString()
		);
		
		// Logging is queued to the main thread.
		MainThreadQueue.Enqueue(() => DBG.Log(message, DBG.LogSeverity.ERROR));
		
		// Win32 errors wrapped in an HRESULT keep their code in the low 16 bits. For example, an
		// HRESULT carrying code 112 masks to 112 and matches ERROR_DISK_FULL, so only those two
		// codes report OUT_OF_DISK_SPACE.
		long hr = Marshal.GetHRForException(error) & 0xFFFF;
		
		bool outOfDiskSpace = hr == ERROR_HANDLE_DISK_FULL || hr == ERROR_DISK_FULL;
		// Called from the thread that hit the error, once per failed bundle.
		onFailure((outOfDiskSpace) ? Error.OUT_OF_DISK_SPACE : Error.FAILED_TO_DOWNLOAD_ASSET_BUNDLE, error);
		
		DownloadResult failureResult;
		failureResult.Success = false;
		failureResult.DownloadSize = downloadedBytes;
		failureResult.Duration = bundle.DownloadTimeSeconds;
		
		return failureResult;
	}
	
	private struct DownloadResult {
		public bool Success;
		public long DownloadSize;
		public double Duration;
	}
	
	// Split bundlesToDownload into starterBundles and remainingBundles.
	private static void PickStarterAssets(List<AssetBundleModel> bundlesToDownload, out List<AssetBundleModel> starterBundles, out List<AssetBundleModel> remainingBundles) {
		starterBundles = new List<AssetBundleModel>();
		remainingBundles = new List<AssetBundleModel>();
		
		// Keeps the sorted order within each list. Starter bundles are matched by name.
		foreach (AssetBundleModel bundle in bundlesToDownload._foreach()) {
			if (GlobalVars.StarterAssetBundles.Contains(bundle.Name)) {
				starterBundles.Add(bundle);
			}
			else {
				remainingBundles.Add(bundle);
			}
		}
	}
	
	// must be public for use in patching bundles and retries after a failed start
	// download
	public static Exception DownloadIndexFile(CALLALIOTransferUtility.Server source = CALLALIOTransferUtility.Server.CALLALIO)
	{
		string url = string.Format(REMOTE_GZ_PATH_FORMAT, REMOTE_VERSION);
		
		Exception exceptionDownload = CALLALIOTransferUtility.Download(LOCAL_XML_PATH + ".gz", url, source, 5);
		
		if (exceptionDownload == null)
		{
			// Holds the gzip bytes as downloaded. DecompressGZIP produces the XML text.
			byte[] uncompressedData = File.ReadAllBytes(LOCAL_XML_PATH + ".gz");
			byte[] xmlData = uncompressedData.DecompressGZIP();
			File.WriteAllBytes(LOCAL_XML_PATH, xmlData);
			// A download success can still return the conversion error. The text index is already
			// written by then.
			exceptionDownload = GenerateBXmlFile(LOCAL_XML_PATH, LOCAL_BXML_PATH);
			// Backup flags are set on the main thread, after this method returns.
			MainThreadQueue.Enqueue(() => IOUtil.DeviceSetNoBackup(LOCAL_ASSET_BUNDLE_WITH_DEVICE_COMPRESSION_PATH));
			MainThreadQueue.Enqueue(() => IOUtil.DeviceSetNoBackup(LOCAL_XML_PATH + ".gz"));
			MainThreadQueue.Enqueue(() => IOUtil.DeviceSetNoBackup(LOCAL_XML_PATH));
		}

		return exceptionDownload;
	}
	
	public static Exception GenerateBXmlFile(string sourceXmlPath, string destinationBXmlPath)
	{
		try
		{
			MainThreadQueue.Enqueue(() => DBG.Log("Converting AssetBundle Xml->BXml: " + destinationBXmlPath));
			XmlDocument xdoc = new XmlDocument();
			xdoc.Load(sourceXmlPath);
			BXmlDocument bxdoc = new BXmlDocument();
			bxdoc.Load(xdoc);
			using (var stream = IOUtil.OpenWrite(destinationBXmlPath))
			{
				bxdoc.Save(stream, true);
			}

			MainThreadQueue.Enqueue(() => IOUtil.DeviceSetNoBackup(destinationBXmlPath));
		}
		catch(System.Exception domEx)
		{
			return domEx;
		}

		return null;
	}
	
	//Removes any files in the AssetBundle Download location that are not indexed in the downloaded List<>.
	private static Dictionary<AssetBundleModel, string> DeleteNonIndexedFiles(List<AssetBundleModel> remoteBundles)
	{
		// infer content hash from path; extract hash, e.g.: "abcdefg" from "Hash_Assets/AssetBundles/AssetBundles/X/Y/Z-abcdefg.unity3d"
		
		Dictionary<string, AssetBundleModel> remotePathToAssetBundle = new Dictionary<string, AssetBundleModel>();
		Dictionary<string, AssetBundleModel> assetBundleNameToModel = new Dictionary<string, AssetBundleModel>();
		
		foreach (AssetBundleModel remoteBundle in remoteBundles._foreach()) {
			assetBundleNameToModel[remoteBundle.Name] = remoteBundle;
			remotePathToAssetBundle[remoteBundle.LocalPath] = remoteBundle;
		}
		
		// Look at each file and delete it if it's not in the server's list.
		string[] localFiles = Directory.GetFiles(LOCAL_ASSET_BUNDLE_WITH_BUILD_POOL_PATH, "*.*", SearchOption.AllDirectories);
		HashSet<string> localFilesSet = new HashSet<string>(localFiles);
		
		foreach(string localFile in localFiles) {			
			// Only files under the quality directory are changed by the Replace, so files
			// elsewhere in the build pool never pass the check below and are kept. Files without a
			// '-' before the last '.' after the last separator are kept too.
			string localFilePath = localFile.Replace(LOCAL_ASSET_BUNDLE_WITH_QUALITY_PATH, string.Empty);
			int hashStartChar = localFilePath.LastIndexOf('-');
			int hashEndChar = localFilePath.LastIndexOf('.');
			int lastDirectorySeparatorIndex = localFilePath.LastIndexOf(Path.DirectorySeparatorChar);
					
			if (localFilePath != localFile && hashStartChar != -1 && hashEndChar != -1 && lastDirectorySeparatorIndex != -1 && lastDirectorySeparatorIndex < hashStartChar && hashStartChar < hashEndChar)
			{
				// For "UI<sep>foo-abc.unity3d" under the quality path, the hash is "abc", the path
				// is "UI<sep>", and the lookup key is "UI/abc", compared against bundle names.
				string assetBundleContentHash = localFilePath.Substring(hashStartChar + 1, hashEndChar - hashStartChar - 1);
				string assetBundlePath = localFilePath.Substring(0, lastDirectorySeparatorIndex + 1);
				string assetBundlePlusHash = assetBundlePath + assetBundleContentHash;
				assetBundlePlusHash = assetBundlePlusHash.Replace(Path.DirectorySeparatorChar, '/');
			
				if (assetBundleNameToModel.ContainsKey(assetBundlePlusHash))
					continue;
		
				DBG.Log(String.Format("Deleting non-indexed file: {0}", localFile));

				try { 
					// Removed from the set before deleting, so even if the delete throws, the
					// cache records for this file are invalidated in the loop below.
					localFilesSet.Remove(localFile);
					File.Delete(localFile);
				}  
				catch(System.Exception ex) { 
					DBG.Log("Unable to delete " + localFile + " \n\n" + ex, DBG.LogSeverity.WARN);
				}
					
				try {
					AssetBundleCache.Invalidate(assetBundlePlusHash, true);
				}
				catch(System.Exception ex) {
					DBG.Log("Unable to delete " + localFile + " \n\n" + ex, DBG.LogSeverity.WARN);
				}
			}
		}
				
		// Upgrade bundles that can be renamed in place
		Dictionary<AssetBundleModel, string> bundlesToUpgrade = new Dictionary<AssetBundleModel, string>();

		foreach(AssetBundleCache.CacheRecord localBundleRecord in AssetBundleCache.GetCachedAssetBundleRecords()) 
		{
			string localPath = LOCAL_ASSET_BUNDLE_WITH_QUALITY_PATH + localBundleRecord.Path.Replace('/', Path.DirectorySeparatorChar);

			// Any cache record whose file was not found, or was just deleted, is invalidated so
			// the bundle counts as missing and is downloaded again.
			if (!localFilesSet.Contains(localPath))
			{
				DBG.Log("Invalidating " + localBundleRecord + " because it DNE on disk.");
				AssetBundleCache.Invalidate(localBundleRecord.Name, true);
			}
			else
			{
				AssetBundleModel remoteBundle;
				
				// Only bundles still in the index whose path changed between versions are renamed,
				// upgraded or dropped.
				if (assetBundleNameToModel.TryGetValue(localBundleRecord.Name, out remoteBundle) && remoteBundle.Path != localBundleRecord.Path) 
				{
					bool pathExtensionsDiffer = Path.GetExtension(remoteBundle.Path) != Path.GetExtension(localBundleRecord.Path);
					
					// This check should have already been done server-side, but double-check just in case.
				    bool sameContent = localBundleRecord.ContentChecksum == remoteBundle.ContentChecksum;
					// there are couple of bundles that the async upgrade fails on, 
					// force the upgrade to be sync instead
					bool isBlacklisted =  GlobalVars.BundleUpgradeBlacklist.Contains(remoteBundle.Name);
					// An in-place async upgrade needs a changed extension, an unchanged content
					// checksum and no blacklist entry.
					bool isAsyncUpgrade = pathExtensionsDiffer && sameContent && !isBlacklisted;
					
					if(isAsyncUpgrade && !StrictDeletion) 
					{
						// Schedule the upgrade for later.
						bundlesToUpgrade.Add(remoteBundle, remoteBundle.LocalPath);
						remoteBundle.LocalPath = localPath;
					}
					else if (StrictDeletion || pathExtensionsDiffer) 
					{
						// These bundles should be updated on startup because their content hashes match but they're not a direct upgrade.
						AssetBundleCache.Invalidate(localBundleRecord.Name, true);
						try { if (File.Exists(localPath)) { localFilesSet.Remove(localPath); File.Delete(localPath); } }
						catch(System.Exception ex) { DBG.Log(String.Format("Unable to delete {0}. Exception: {1}", localPath, ex)); }
					}
					else 
					{
						// This is a rename operation between versions here
						try {
							string oldPath = localPath;
							string newPath = remoteBundle.LocalPath;

							// File.Move throws when the destination exists, so any file already at
							// the new path is removed first.
							if(File.Exists(newPath)) 
							{
								localFilesSet.Remove(newPath);
								File.Delete(newPath);
							}

							DBG.Log(String.Format("Renaming {0} to {1}", oldPath, newPath));
							File.Move(oldPath, newPath);

							// Keeps the set matching the disk, because the cache-record loop looks
							// files up in it.
							localFilesSet.Remove(oldPath);
							localFilesSet.Add(newPath);

							AssetBundleCache.UpdatePath(remoteBundle);
						}
						catch(System.Exception ex) {
							DBG.Log(String.Format("Exception while renaming a bundle: {0} \nInvalidating {1} because it DNE on disk.", ex, localBundleRecord.Name));

							AssetBundleCache.Invalidate(localBundleRecord.Name, true);
							if (File.Exists(localPath)) { localFilesSet.Remove(localPath); File.Delete(localPath); }
						}
					}
				}
			}
		}
		
		return bundlesToUpgrade;
	}	
	
	// Reads AssetBundle bundlesToUpgrade and performs an Async Upgrade of that bundle, returns true on Completion
	public static bool UpgradeBundle(bool invalidateOnFailure)
	{
		if (BundlesToUpgrade.Count == 0) {
			return false;
		}
		
		// Get bundle update info and remove it from list
		// Takes the first key from the dictionary's own order. It is removed before upgrading, so
		// a skipped or failed bundle is not retried from this list.
		Dictionary<AssetBundleModel, string>.KeyCollection.Enumerator e = BundlesToUpgrade.Keys.GetEnumerator();
		e.MoveNext();
		AssetBundleModel bundle = e.Current;
		string desiredPath = BundlesToUpgrade[bundle];
		string currentPath = bundle.LocalPath;
		e.Dispose();
		BundlesToUpgrade.Remove(bundle);
		
		// A loaded bundle's file is in use, so it is dropped from the list without upgrading.
		if (AssetBundleLoader.IsBundleLoaded(bundle.Name)) {
			DBG.Log("[Bundles] Skipping upgrade for " + bundle.Name + " since it is already loaded");
			return false;
		}

		DBG.Log("[Bundles] Upgrading " + bundle.Name);
		
		// Attempt upgrade
		bool success = BundleUpgrader.Upgrade(bundle, desiredPath, currentPath);
		
		// Do verification
		bool verified = false;
		
		try
		{
			// An exception from verification counts as unverified.
			verified = success && VerifyBundle(desiredPath, bundle);
		}
		catch
		{
			DBG.Log("[Bundles] Verification failure 8: " + bundle.Name, DBG.LogSeverity.WARN);
		}
		
		// Finalize or abort
		try 
		{
			if(success && verified)
			{
				// Success. Update cache and delete old bundle
				AssetBundleCache.Invalidate(bundle, false);
				bundle.LocalPath = desiredPath;
				AssetBundleCache.Validate(bundle);
				AssetBundleCache.Save();
				
				// The cache now points at the verified file, so a failure to delete the old one
				// must not fall through to deleting the new one.
				try {
					File.Delete(currentPath);
				}
				catch {
					DBG.Log("[Bundles] File error while deleting the old bundle " + currentPath, DBG.LogSeverity.ERROR);
				}
				
				return true;
			}
			else
			{
				if(!success)
				{
					DBG.Log("[Bundles] Upgrade process failed for bundle " + bundle.Name, DBG.LogSeverity.ERROR);
				}
				else
				{
					DBG.Log("[Bundles] Upgrade verification failed for bundle " + bundle.Name, DBG.LogSeverity.ERROR);
				}
			}
		}
		catch
		{
			DBG.Log("[Bundles] File error while upgrading on-disk bundle", DBG.LogSeverity.ERROR);
		}
		
		// Every path that reaches here removes the partial or unverified upgraded file.
		if (File.Exists(desiredPath))
		{
			File.Delete(desiredPath);
		}
		
		// Delete the downloaded bundle if specified. Otherwise let it be cache to resume upgrade later when battery isn't too low.
		if(invalidateOnFailure) 
		{
			AssetBundleCache.Invalidate(bundle, false);
			AssetBundleCache.Save();
			
			File.Delete(currentPath);
		}
		
		return false;
	}
	
	// Returns false if any of the sanity checks on the upgraded bundle fails.
	public static bool VerifyBundle(string path, AssetBundleModel model)
	{
		LANRATRABundle bundle = LANRATRABundle.FromFile(path);
		
		List<string> assets = new List<string>();
		
		// model.Assets resolve to names like:
		// Assets/HDAssets/NGUI/Sprites/Atlases/IpodHDAtlases/BackToBaseBar.prefab
		// get the last part of it
		foreach(string asset in model.Assets)
		{
			// LastIndexOf returns -1 when there is no '/', so +1 keeps the whole string.
			string name = asset.Substring(asset.LastIndexOf("/") + 1);
			assets.Add(name);
		}
		
		// True only for Building and Unit bundles. These skip the texture pairing check and must
		// instead list an "atlas0 material" entry, checked after the loop.
		bool isBuildingOrUnit = model.type == AssetBundleModel.ContentType.Building || model.type == AssetBundleModel.ContentType.Unit;
		
		bool isSeparateAlpha = model.Name.StartsWith("UI/image_");

		foreach(LANRATRABundle.AssetInfo asset in bundle.Assets)
		{
			if(!assets.Contains(asset.Name))
			{
				// Asset is found in bundle but not the model.
				DBG.Log("[Bundles] Verification failure 2: " + model.Name, DBG.LogSeverity.WARN);
				return false;
			}
			else
			{
				assets.Remove(asset.Name);
				
				if(asset.Type == LANRATRAAsset.AssetType.Texture && !asset.Name.EndsWith("_SeparateAlpha") && !isBuildingOrUnit)
				{					
					// Make sure that SD textures come with HD counterparts. Doesn't work for all textures because of how
					// SeparateAlpha works, which throws off the 1:1 correspondence.
					// We will remove the _SD suffix because HD is enough there. SD is expected to be there though.
					if (!isSeparateAlpha) { 
						// Strips the 3-character "_SD" suffix, so "Bar_SD" looks for "Bar". A name
						// without the suffix was already removed just above, so it passes only if
						// the model lists it a second time.
						string checkName = asset.Name.EndsWith("_SD") ? asset.Name.Substring(0, asset.Name.Length - 3) : asset.Name;
						if (assets.Contains(checkName)) {
							assets.Remove(checkName);
						} else {
							DBG.Log("[Bundles] Verification failure 1: " + model.Name, DBG.LogSeverity.WARN);
							return false;
						}
					}
				}
			}
		}
		
		if(isBuildingOrUnit)
		{
			//Materials from Elements atlas don't show up in i.Assets for reasons unknow at the time of writing this
			if (assets.Contains("atlas0 material"))  {
				assets.Remove("atlas0 material");
			} else if (assets.Contains("atlas0 material_SD"))  {
				assets.Remove("atlas0 material_SD");
			} else {
				// Atlas material should appear unless it's already moot
				DBG.Log("[Bundles] Verification failure 3: " + model.Name, DBG.LogSeverity.WARN);
				return false;
			}
		}
		
		if (assets.Count > 0)
		{
			// There are assets in model not present in bundle.
			DBG.Log("[Bundles] Verification failure 4: " + model.Name, DBG.LogSeverity.WARN);
			return false;
		}
		
		foreach (LANRATRABundle.AssetInfo asset in bundle.Assets) {
			if (asset.Type == LANRATRAAsset.AssetType.Texture) {
				LANRATRATextureAsset texture = bundle.LoadAsset(asset.Name, asset.Type) as LANRATRATextureAsset;
				
				int bitsPerPixel = LANRATRATextureAsset.GetBitsPerPixel(texture.Format);
				int blockWidth = LANRATRATextureAsset.GetBlockWidth(texture.Format);
				// Bytes in one compressed block. For example, 4 bits per pixel with 4-pixel-wide
				// blocks gives 4 * 4 * 4 / 8 = 8 bytes, so Data must be at least 8 bytes and a
				// multiple of 8.
				int bytesPerBlock = bitsPerPixel * blockWidth * blockWidth / 8;
				
				// Check for an unreasonably small texture
				if (texture.Data.Length < bytesPerBlock) {
					DBG.Log("[Bundles] Verification failure 5: " + model.Name, DBG.LogSeverity.WARN);
					return false;
				}
				
				// Check for a texture whose length is not a multiple of the block size
				if (texture.Data.Length % bytesPerBlock != 0) {
					DBG.Log("[Bundles] Verification failure 6: " + model.Name, DBG.LogSeverity.WARN);
					return false;
				}
				
				// Check for a texture with exactly 1 (or more) blocks: Because it never happens, and usually it means the texture is zeroed out
				byte[] firstBlock = new byte[bytesPerBlock];
				Array.Copy(texture.Data, firstBlock, bytesPerBlock);
				
				bool blockMatchFound = false;
				// Compares every later byte with the byte at the same offset in the first block.
				// The flag turns true at the first difference. If it stays false, the whole
				// texture is the first block repeated (all zeros, for instance) and is rejected.
				for (int i = bytesPerBlock; i < texture.Data.Length; i++) {
					if (texture.Data[i] != firstBlock[i % bytesPerBlock]) {
						blockMatchFound = true;
						break;
					}
				}
				
				if (!blockMatchFound) {
					DBG.Log("[Bundles] Verification failure 7: " + model.Name, DBG.LogSeverity.WARN);
					return false;
				}
			}
		}
		
		return true;
	}
	
	// Upgrade all bundles, blocking until finished
	private static void UpgradeAllBundles() {
		Status = State.Upgrading;
		Overall = BundlesToUpgrade.Count;
		progress = 0;
		
		System.Collections.IEnumerator coroutine = UpgradeAllBundlesCoroutine();
		
		MainThreadQueue.Enqueue(() => Main.GetInstance().StartCoroutine(coroutine));
		
		// Blocks the calling thread until the main-thread coroutine has counted every bundle. It
		// must not run on the main thread, which would then never run the coroutine. Here it is
		// reached with AssetIndexLock held.
		while (progress < Overall) {
			Thread.Sleep(100);
		}
	}
	
	// Upgrade all bundles, executing over multiple frames
	private static System.Collections.IEnumerator UpgradeAllBundlesCoroutine() {
		while (BundlesToUpgrade.Count > 0) {
			// Counted for failures and exceptions too, so the wait loop in UpgradeAllBundles always
			// ends.
			try {
				UpgradeBundle(true);
			}
			catch (System.Exception ex) {
				DBG.Log("[Bundles] Exception while upgrading a bundle: " + ex, DBG.LogSeverity.ERROR);
			}
			progress++;
			yield return null;
		}
		
		// Runs once, after the last upgrade.
		GC.Collect();
	}
	
	// Attempt to update the format of existing asset bundles left in place by storage optimization.
	private static void UpdateCacheFormat(List<AssetBundleModel> remoteBundles) {
		foreach (AssetBundleModel bundle in remoteBundles._foreach()) {
			// Invalidating and then validating rewrites the record in the current format.
			if (AssetBundleCache.IsDownloaded(bundle) && !AssetBundleCache.IsFormatUpToDate(bundle)) {
				AssetBundleCache.Invalidate(bundle, true);
				AssetBundleCache.Validate(bundle);
			}
		}
	}
	
	// Return the list of bundless that should be downloaded, given the provided list of bundles present on the server.
	private static List<AssetBundleModel> GetBundlesToDownload(List<AssetBundleModel> remoteBundles) {
		List<AssetBundleModel> bundlesToDownload = new List<AssetBundleModel>();
		
		foreach (AssetBundleModel remoteBundle in remoteBundles._foreach()) {
			// FTUE bundles are never part of the download list.
			if(!FTUEAssetBundleCache.IsFTUEAssetBundle(remoteBundle) && !remoteBundle.IsDownloaded) {
				bundlesToDownload.Add(remoteBundle);
			}
		}
		
		// Sort by size so we don't download M small bundles after downloading N large bundles (and the download threads only go N at a time)
		// i.e. fill in the available threads with whatever the next thread would grab and do that until there are no more bundles left
		bundlesToDownload.Sort();
		return bundlesToDownload;
	}
	
	public enum Error
	{
		FAILED_TO_DOWNLOAD_REMOTE_XML = 0,
		FAILED_TO_PARSE_REMOTE_XML = 1,
		ASSET_BUNDLES_ARE_UNAVAILABLE = 2,
		FAILED_TO_DOWNLOAD_ASSET_BUNDLE = 3,
		FAILED_TO_NUKE_ASSET_BUNDLES = 4,
		OUT_OF_DISK_SPACE = 5,
		MALFORMED_INDEX_FILE = 6,
		UNKNOWN = 7,
	}

	public enum State
	{
		Idle = 0,
		Communicating,
		Verifying,
		Upgrading,
		Downloading,
		Complete,
		Error
	}
}

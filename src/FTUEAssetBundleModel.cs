/// <summary>
/// Serves an asset bundle that ships inside the app's Resources instead of being fetched: it always
/// reports itself as downloaded, and on first load copies the packed bytes to a file under the FTUE
/// copy path so both bundle loaders read from disk. Download throws because there is nothing to
/// fetch.
/// </summary>
public sealed class FTUEAssetBundleModel : AssetBundleModel {
    public FTUEAssetBundleModel(BXmlNode xml) : base(xml) {
        // With no remote path, the model's Path is both the Resources key and the suffix of the
        // on-disk copy path.
        RemotePath = null;
        LocalPath = Path;
    }
    public override bool IsDownloaded {
        get {
            return true;
        }
    }
    public override UnityEngine.AssetBundle LoadUnityBundleFromFile() {
        string copyPath = GetCopyPath();
        return UnityEngine.AssetBundle.LoadFromFile(copyPath);
    }
    public override LANRATRABundle LoadLANRATRABundleFromFile() {
        string copyPath = GetCopyPath();
        return LANRATRABundle.FromFile(copyPath);
    }
    private string GetCopyPath() {
        string copyPath = AssetBundleDownloader.LOCAL_ASSET_BUNDLE_FTUE_COPY_PATH + LocalPath;
        // The copy is written only when missing, so later loads reuse the existing file.
        if (!System.IO.File.Exists(copyPath)) {
            CreateOnDiskCopy();
        }
        return copyPath;
    }
    private void CreateOnDiskCopy() {
        string copyPath = AssetBundleDownloader.LOCAL_ASSET_BUNDLE_FTUE_COPY_PATH + LocalPath;
        string directory = System.IO.Path.GetDirectoryName(copyPath);
        if (!System.IO.Directory.Exists(directory)) {
            System.IO.Directory.CreateDirectory(directory);
        }
        UnityEngine.TextAsset textAsset = UnityEngine.Resources.Load<UnityEngine.TextAsset>(LocalPath);
        // If no resource loads, nothing is written, yet callers still receive the copy path.
        if (textAsset != null) {
            System.IO.File.WriteAllBytes(copyPath, textAsset.bytes);
            UnityEngine.Resources.UnloadAsset(textAsset);
            IOUtil.DeviceSetNoBackup(copyPath);
        }
    }
    public override System.Exception Download(int attempt, SevenZip.Compression.LZMA.Decoder decoder) {
        throw new System.InvalidOperationException();
    }
}

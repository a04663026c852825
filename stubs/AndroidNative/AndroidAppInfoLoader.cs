// Stand-in for the native plug-in's AndroidAppInfoLoader: the package info of the running app.
public class AndroidAppInfoLoader : SA_Singleton<AndroidAppInfoLoader>
{
	public const string PACKAGE_INFO_LOADED = "package_info_loaded";

	public AN_PackageInfo PacakgeInfo = new AN_PackageInfo();

	// There is no Android package on this host, so the info keeps its empty values.
	public void LoadPackageInfo() { Answer(PACKAGE_INFO_LOADED, PacakgeInfo); }
}

public class AN_PackageInfo
{
	public string packageName = string.Empty;
}

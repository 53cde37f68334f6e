/*
 * Builds the content server endpoint URLs from a base address taken from the CONTENT_SERVER_URL
 * environment variable, or a built-in default when it is unset. The properties and version methods
 * are recomputed on every read, appending Settings.Database and Settings.ClientID so they follow
 * the current settings. ApiVersionCheckUrl is a readonly field, so it is built once when the type
 * is initialized and keeps the ClientID value from that moment.
 */
namespace LandeTec.Network.Http
{
    public static class ContentServerApiUrls
    {
        /// <summary>
        /// Read once at type initialization, so changing the variable later has no effect in a
        /// running process.
        /// </summary>
        internal static readonly string ContentServerUrl = System.Environment.GetEnvironmentVariable("CONTENT_SERVER_URL") ?? "http://content.service.example/VCareappAPIL/api/";

        internal static string SaveDiagnosticsUrl =>
            GenerateContentServerUrl("saveDiagnostics.php?isDev=");

        internal static string RemoteUpdateUrl =>
            GenerateContentServerUrl("updateChecker.php?isDev=");

        internal static string HeartBeatUrl =>
            GenerateContentServerUrl("hartbeat.php?isDev=");

        internal static string ImageUrl =>
            GenerateContentServerUrl("getImage.php?isDev=");

        internal static string DeviceInfoUrl =>
            GenerateContentServerUrl("saveDeviceInfo.php?isDev=");

        internal static string WebDataUrl =>
            GenerateContentServerUrl("getWebData.php?isDev=");

        internal static string ClientDataUrl =>
            GenerateContentServerUrl("getClientData.php?isDev=");

        internal static string QuickModesUrl =>
            GenerateContentServerUrl("getQuickModes.php?isDev=");

        /// <summary>
        /// Built inline, but it has the same shape as GenerateContentServerUrl without a version.
        /// </summary>
        internal static string ClientEndpointsUrl =>
            $"{ContentServerUrl}getURL.php?isDev={Settings.Database}&a={Settings.ClientID}";

        internal static string ErrorsUrl =>
            GenerateContentServerUrl("saveerrors.php?isDev=");

        internal static string LastErrorUrl =>
            $"{ContentServerUrl}getErrorTimeStamp.php?isDev={Settings.Database}&a={Settings.ClientID}";

        /// <summary>
        /// The path must end in "isDev=" because Settings.Database is appended straight after it;
        /// for example, CodeUrl("2") yields base + "sendCode.php?isDev=" + Database +
        /// "&amp;version=2&amp;a=" + ClientID.
        /// </summary>
        private static string GenerateContentServerUrl(string path, bool includeVersion = false, string version = "1")
        {
            if (includeVersion)
            {
                return $"{ContentServerUrl}{path}{Settings.Database}&version={version}&a={Settings.ClientID}";
            }
            else
            {
                return $"{ContentServerUrl}{path}{Settings.Database}&a={Settings.ClientID}";
            }
        }

        internal static string CodeUrl(string version) => GenerateContentServerUrl("sendCode.php?isDev=", true, version);
        internal static string FileListUrl(string version) => GenerateContentServerUrl("getFileList.php?isDev=", true, version);
        internal static string MetaDataUrl(string version) => GenerateContentServerUrl("getMetaData.php?isDev=", true, version);
        internal static string FormTemplatesUrl(string version) => GenerateContentServerUrl("getFormTemplates.php?isDev=", true, version);
        internal static string FormMetaDataUrl(string version) => GenerateContentServerUrl("getFormTemplatesMeta.php?isDev=", true, version);

        internal static readonly string ApiVersionCheckUrl = $"{ContentServerUrl}getClintVersion.php?a={Settings.ClientID}";
    }
}

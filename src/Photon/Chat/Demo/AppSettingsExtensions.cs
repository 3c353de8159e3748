using Photon.Realtime;

namespace Photon.Chat.Demo
{
    /// <summary>Provides extension methods for the Photon-AppSetting type and simplifies access to them.</summary>
    public static class AppSettingsExtensions
    {
        /// <summary>
        /// This method converts the current PhotonServerSetting to an instance of ChatServerSettings.
        /// </summary>
        public static ChatAppSettings GetChatSettings(this AppSettings appSettings)
        {
            // A null FixedRegion is used when the best region is chosen, and a null Server when
            // the default name server is used. The ushort cast keeps only the low 16 bits in an
            // unchecked context, so ports above 65535 wrap.
            return new ChatAppSettings()
            {
                AppIdChat = appSettings.AppIdChat,
                AppVersion = appSettings.AppVersion,
                FixedRegion = appSettings.IsBestRegion ? null : appSettings.FixedRegion,
                NetworkLogging = appSettings.NetworkLogging,
                Protocol = appSettings.Protocol,
                EnableProtocolFallback = appSettings.EnableProtocolFallback,
                Server = appSettings.IsDefaultNameServer ? null : appSettings.Server,
                Port = (ushort)appSettings.Port,
            };
        }
    }
}

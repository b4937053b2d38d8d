namespace PCKassaHK.Models
{
    /// <summary>
    /// Settings shared by the head-office code.
    /// </summary>
    public class GlobalSettingShared
    {
        public static readonly GlobalSettingShared I = new GlobalSettingShared();

        public UserSettings User { get; } = new UserSettings();
    }
}

namespace PCKassaHK.Models
{
    /// <summary>
    /// Settings shared by the head-office code (this product's earlier name, PCKassaHK).
    /// </summary>
    public class GlobalSettingShared
    {
        public static readonly GlobalSettingShared I = new GlobalSettingShared();

        public UserSettings User { get; } = new UserSettings();
    }
}

namespace BRILEVIO.Models
{
    /// <summary>
    /// A cashier (anvandare) of one store. PcKassaId is the user's number in the till; a user
    /// posted again with the same PcKassaId and StoreId overwrites the stored one.
    /// </summary>
    public class StoreUser
    {
        public int Id { get; set; }
        public int PcKassaId { get; set; }

        /// <summary>
        /// The same value as PcKassaId, under the name the code also uses for it.
        /// </summary>
        public int WellaVexId
        {
            get { return PcKassaId; }
            set { PcKassaId = value; }
        }

        public int StoreId { get; set; }
        public string FullName { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Signature { get; set; }
        public string Email { get; set; }
        public string StaffCard { get; set; }
    }
}

namespace ViewRes {
    /// <summary>
    ///   The mail texts of Email.resx (embedded as BRILEVIO.Resources.Email.Email), in the
    ///   thread's UI culture.
    /// </summary>
    public class Email {
        
        private static readonly global::System.Resources.ResourceManager resourceMan =
            new global::System.Resources.ResourceManager("BRILEVIO.Resources.Email.Email", typeof(Email).Assembly);
        
        /// <summary>
        ///   The reset-password mail ({0} the link, {1} the user name).
        /// </summary>
        public static string ResetPasswordMail {
            get {
                return resourceMan.GetString("ResetPasswordMail");
            }
        }
    }
}

/*
 * Reads the store's users from the local database through ZendeTra and posts each one separately
 * to the web API. Each post is judged only by its status code: 200 or 201 counts as success,
 * anything else is logged, and the loop moves on to the next user. Nothing is kept between runs
 * and no settings are saved.
 */
namespace HKService.Classes
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using BRILEVIO.Models;
    using global::HKService.Models;
    using ClientSettings = BRILEVIO.Models.ClientSettings;
    using ZendeTra;
    using System.Timers;
    using RestSharp;

    /// <summary>
    /// SyncUsersClass class
    /// </summary>
    internal class SyncUsers
    {
        private readonly IZendeTra _brilevio;
        private readonly ErrorLogger _el;
        private readonly ClientSettings _cs;
        private readonly ServerSettings _ss;
        private readonly HkLoginSettings _login;
        private readonly Store _store;

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncUsers"/> class.
        /// </summary>
        /// <param name="store">
        /// The store.
        /// </param>
        /// <param name="settings">The settings.</param>
        /// <param name="ss">The ss.</param>
        /// <param name="login">The login.</param>
        public SyncUsers(Store store, ClientSettings settings, ServerSettings ss, HkLoginSettings login)
        {
            this._cs = settings;
            _ss = ss;
            _login = login;
            this._brilevio = new ZendeTra(settings.Server, settings.Catalog, settings.Password);
            this._store = store;
            // This client serves only the logger, which here takes its license key from the client
            // settings.
            RestClient client = HkLogin.CreateClient(_ss.WebDir, login.UserName, login.Password, _store.Id);
            this._el = new ErrorLogger(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\PCKassaHKService\\SyncUsersClass.txt",
                client,
                store.Id, settings.LicenseKey);
        }

        /// <summary>
        /// Start the sync.
        /// </summary>
        public void Sync()
        {
            this._el.LogSeperator(this._cs.DetailedLoggingEnabled);
            this._el.LogInfo("Syncing users...", this._cs.DetailedLoggingEnabled);

            // One fresh client is used for every post in this run.
            RestClient restClient = HkLogin.CreateClient(this._ss.WebDir, this._login.UserName, this._login.Password, this._store.Id);

            // A null list is treated as a read failure and logged as an error; an empty list logs
            // zero users and posts nothing.
            List<StoreUser> users = this._brilevio.GetUsers(this._cs.PcKassaDir, this._store);
            if (users != null)
            {
                this._el.LogInfo(string.Format("Found {0} users to sync.", users.Count), this._cs.DetailedLoggingEnabled);

                foreach (StoreUser user in users)
                {
                    RestRequest request = new RestRequest
                    {
                        Method = Method.POST,
                        Resource = "StoreUser/Post",
                        RequestFormat = DataFormat.Json
                    };
                    request.AddBody(user);
                    IRestResponse response = restClient.Execute(request);
                    // Any other status, such as 400 or 0 from a failed connection, is logged and
                    // that user is skipped without retry.
                    if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.Created)
                    {
                        this._el.LogInfo(string.Format("Error posting user, code: {0}", response.StatusCode), this._cs.DetailedLoggingEnabled);
                    }
                }
            }
            else
            {
                // Logged when general logging is on, whereas the per-user messages follow the
                // detailed-logging flag.
                this._el.LogError(string.Format("Couldn't get users from database!"), this._cs.LoggingEnabled);
            }
        }
    }
}

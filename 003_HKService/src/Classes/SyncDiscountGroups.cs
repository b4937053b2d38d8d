/*
 * Fetches this store's discount groups from a REST service and applies them to a local system
 * through IZendeTra. Deleted groups are removed locally first, then the rest are written, each
 * preceded by its chain department when one is set. After each successful local change, a
 * ConfirmGot request reports that group back to the service. The sync timestamp is recorded before
 * any group is processed, and settings are saved at the end on every path that does not throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using BRILEVIO.Models;
using RestSharp;
using ZendeTra;

namespace HKService.Classes
{
    internal class SyncDiscountGroups
    {
        private readonly IZendeTra _brilevio;
        private readonly Store _store;
        private readonly ErrorLogger _el;
        private readonly ServerSettings _ss;
        private readonly ClientSettings _cs;
        private readonly HkLoginSettings _login;
        private readonly RestClient _restClient;
        public SyncDiscountGroups(Store store, ClientSettings cs, ServerSettings ss, HkLoginSettings login)
        {
            _store = store;
            _cs = cs;
            _ss = ss;
            _login = login;
            _brilevio = new ZendeTra.ZendeTra(_cs.Server, _cs.Catalog, _cs.Password);
            // The client must exist before the logger below, which is given it.
            _restClient = HkLogin.CreateClient(ss.WebDir, login.UserName, login.Password, _store.Id);
            _el = new ErrorLogger(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\PrireRia\\SyncDiscountGroupsClass.txt", _restClient, store.Id, ss.LicenseKey);
        }

        public void Sync()
        {
            List<DiscountGroup> groups = new List<DiscountGroup>();
            _el.LogSeperator(_cs.DetailedLoggingEnabled);
            _el.LogInfo("Synchronizing all discount groups...", _cs.DetailedLoggingEnabled);
            var request = new RestRequest() { Method = Method.GET, Resource = "/DiscountGroups/GetForStore/?storeId=" + _store.Id, RequestFormat = DataFormat.Json };
            var response = _restClient.Execute<List<DiscountGroup>>(request);
            // Any non-OK status leaves the list empty, so the run ends in the "No discount groups"
            // branch.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                groups = response.Data;
            }
            // Set even when the fetch failed or later steps throw, and before any group is
            // applied.
            _cs.LastDiscountGroupSync = DateTime.UtcNow;
            if (groups.Any())
            {
                try
                {
                    // ToList takes a snapshot of the deleted groups; they are all handled before
                    // any group is written.
                    foreach (var group in groups.Where(x => x.Deleted).ToList())
                    {
                        // Only a true result from the local delete sends the confirmation.
                        if (_brilevio.DeleteDiscountGroup(_store, group.Name))
                        {
                            request = new RestRequest() { Method = Method.GET, Resource = string.Format("/DiscountGroups/ConfirmGot/?id={0}&storeId={1}", group.Id, _store.Id), RequestFormat = DataFormat.Json };
                            _restClient.Execute(request);
                        }
                    }
                    foreach (var group in groups.Where(x => !x.Deleted).ToList())
                    {
                        // The department is fetched and written locally before its group; the
                        // response status is not checked here.
                        if (group.ChainDepartmentId.HasValue)
                        {
                            request = new RestRequest() { Method = Method.GET, Resource = "ChainDepartments/Get?id=" + group.ChainDepartmentId.ToString(), RequestFormat = DataFormat.Json };
                            var RESTresponse = _restClient.Execute<ChainDepartment>(request);
                            ChainDepartment department = RESTresponse.Data;
                            _brilevio.SetDepartment(department, _cs.PcKassaDir);
                        }
                        // As with deletes, only a true result sends the confirmation.
                        if (_brilevio.SetDiscountGroup(_store, group))
                        {
                            request = new RestRequest() { Method = Method.GET, Resource = string.Format("/DiscountGroups/ConfirmGot/?id={0}&storeId={1}", group.Id, _store.Id), RequestFormat = DataFormat.Json };
                            _restClient.Execute(request);
                        }
                    }
                    _el.LogInfo(string.Format("Tried to synchronize {0} discount groups!", groups.Count), _cs.DetailedLoggingEnabled);
                    _el.LogSeperator(_cs.DetailedLoggingEnabled);
                }
                catch (Exception e)
                {
                    _el.LogError(e, "Discount groups sync error", _cs.LoggingEnabled);
                    _el.LogSeperator(_cs.LoggingEnabled);
                }
            }
            else
            {
                _el.LogInfo("No discount groups to sync!", _cs.DetailedLoggingEnabled);
                _el.LogSeperator(_cs.DetailedLoggingEnabled);
            }
            // Persists LastDiscountGroupSync along with the other settings.
            SettingsHandler.SaveSettings(_cs, "DiscountGroups", _ss,_login);
        }
    }
}

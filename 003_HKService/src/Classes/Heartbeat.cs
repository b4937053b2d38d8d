/*
 * Logs in afresh on every Sync call and sends a GET to the store heartbeat endpoint with the store
 * ID and the machine's current UTC offset; the response is ignored.
 */
using System;
using RestSharp;
using RestSharp.Contrib;
using RestSharp.Authenticators;
using BRILEVIO.Models;

namespace HKService.Classes
{
    class Heartbeat
     {

         private readonly Store _store;
         private readonly ServerSettings _ss;
         private readonly HkLoginSettings _login;
         public Heartbeat(Store store, ServerSettings ss, HkLoginSettings login)
         {
             _store = store;
             _ss = ss;
             _login = login;
             
         }

         public void Sync()
         {
             // Offset in minutes from UTC, including daylight saving: UTC+2 gives 120, UTC-5 gives
             // -300.
             double dDifference = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now.ToLocalTime()).TotalMinutes;

             var client = HkLogin.CreateClient(_ss.WebDir, _login.UserName, _login.Password, _store.Id);
             // If login fails the heartbeat is skipped; CreateClient has already logged the
             // failure.
             if (client == null)
                 return;
             var restRequest = new RestRequest { Method = Method.GET, Resource = String.Format("/Store/Heartbeat?storeId={0}&timeZoneOffset={1}", _store.Id, dDifference), RequestFormat = DataFormat.Json };
             client.Execute(restRequest);
         }
     }
}

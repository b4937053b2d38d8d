/*
 * Declares a public Start and three private methods for inventory, disk and memory status, all
 * with empty bodies, so building the class and calling Start has no effect.
 */
namespace HKService.Classes
{
    using BRILEVIO.Models;
    using ZendeTra;
    using RestSharp;
    using System.Timers;

    /// <summary>
    /// SystemLoggingClass class
    /// </summary>
    internal class SystemLogging
    {
        /// <summary>
        /// Initializes the SystemLogging class
        /// </summary>
        public SystemLogging()
        {


        }

        public void Start()
        {
        }

        private void CompleteInventory()
        {
        }

        private void GetDiskStatus()
        {

        }

        private void GetMemoryStatus()
        {

        }
    }
}

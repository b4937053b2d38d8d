namespace BRILEVIO.Controllers.HelpClasses
{
    public static class Constants
    {
        /// <summary>
        /// The folder of the web application that chart images are written to and served from.
        /// </summary>
        public const string IMAGE_LOCATION_PATH = "~/Content/Charts/";
    }
}

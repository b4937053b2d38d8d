/*
 * Loads the updater's client settings by deserializing one fixed XML file in the machine-wide
 * program-data folder. The stream is closed once the object is read.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using HKServiceUpdater.Models;

namespace HKServiceUpdater.Classes
{
    class SettingsHandler
    {
        /// <summary>
        /// Reads %ProgramData%\ZalroRix\ClientSettings.xml; a missing or unreadable file throws.
        /// </summary>
        public static ClientSettings LoadSettings()
        {
            using (var stream = new FileStream(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\ZalroRix\\ClientSettings.xml", FileMode.Open, FileAccess.Read))
            {
                // XmlSerializer throws InvalidOperationException when the XML does not match
                // ClientSettings.
                return (ClientSettings)new XmlSerializer(typeof(ClientSettings)).Deserialize(stream);
            }
        }
    }
}

/*
 * Shared collection fixture for the plug-in tests: one ServicesServer stores uploads under a
 * per-run temp folder. The Dropbox app, the Google client and the Holidays album are registered
 * before Start. The host reaches the server through an environment setting that is set once the
 * server runs. Tests create input files with MakeFiles and locate uploaded copies with Stored.
 * Dispose clears the setting, stops the server and deletes the folder, store included.
 */
using System;
using System.IO;
using EasyDocumentCreator.SNS.Utility;
using FakeServices;
using Xunit;

namespace Tests.Plugins
{
    /// <summary>
    /// One replacement server for the plug-in tests, with the plug-ins' app registered; the host's
    /// setting points at it for the whole collection.
    /// </summary>
    public sealed class ServicesFixture : IDisposable
    {
        public ServicesFixture()
        {
            // A new GUID per fixture gives each run its own folder.
            Folder = Path.Combine(Path.GetTempPath(), "sns-tests-" + Guid.NewGuid().ToString("N"));
            Server = new ServicesServer(0, Path.Combine(Folder, "store"));
            Server.Dropbox.AddApp("YOUR_DROPBOX_APP_KEY", "YOUR_DROPBOX_APP_SECRET");
            Server.Google.AddClient("YOUR_CLIENT_ID.apps.googleusercontent.com", "YOUR_CLIENT_SECRET");
            Server.Google.AddAlbum("Holidays");
            Server.Start();
            // Every plug-in session in the collection reads the server address from this setting,
            // so it must be set before any test creates one.
            Environment.SetEnvironmentVariable(HttpAPILayer.ServicesSetting, Server.BaseURL);
        }

        public ServicesServer Server { get; }
        public string Folder { get; }

        /// <summary>Writes files of random bytes with the given names and returns their paths.</summary>
        public string[] MakeFiles(params string[] names)
        {
            Random random = new Random();
            string[] paths = new string[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                // Sizes range from 2000 to 51999 bytes, since Next(50000) returns 0 to 49999.
                byte[] data = new byte[2000 + random.Next(50000)];
                random.NextBytes(data);
                paths[i] = Path.Combine(Folder, "files", names[i]);
                // Creates Folder/files on first use; a repeated name overwrites the earlier file.
                Directory.CreateDirectory(Path.GetDirectoryName(paths[i]));
                File.WriteAllBytes(paths[i], data);
            }
            return paths;
        }

        public string Stored(string relativePath)
        {
            return Path.Combine(Server.StoreFolder, relativePath);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(HttpAPILayer.ServicesSetting, null);
            Server.Dispose();
            // The recursive delete also removes the server's store, which was created under
            // Folder.
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// Tests marked with Collection("Plugins") share one ServicesFixture instance, which is
    /// injected through their constructors.
    /// </summary>
    [CollectionDefinition("Plugins")]
    public class PluginsCollection : ICollectionFixture<ServicesFixture>
    {
    }
}

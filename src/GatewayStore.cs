using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using Newtonsoft.Json;

namespace BifrostGateway
{
    internal static class GatewayStore
    {
        internal const string FileName = "bifrost_config.json";

        // Stored in the BifrostGateway folder under the BepInEx plugin directory.
        internal static string FilePath
        {
            get { return Path.Combine(Paths.PluginPath, "BifrostGateway", FileName); }
        }

        /// <summary>
        /// Entries that are null or fail IsUsable are dropped without notice. A missing file gives
        /// an empty list and no warning.
        /// </summary>
        internal static List<GatewayServer> Load(out string warning)
        {
            warning = null;
            try
            {
                string path = FilePath;
                if (!File.Exists(path)) return new List<GatewayServer>();

                // DeserializeObject can return null for an empty or "null" file, which is handled
                // below.
                GatewayFile file = JsonConvert.DeserializeObject<GatewayFile>(File.ReadAllText(path));
                var kept = new List<GatewayServer>();
                if (file != null && file.Servers != null)
                {
                    foreach (GatewayServer server in file.Servers)
                    {
                        string problem;
                        if (server != null && server.IsUsable(out problem)) kept.Add(server);
                    }
                }
                return kept;
            }
            catch (Exception ex) when (ex is IOException || ex is JsonException || ex is UnauthorizedAccessException)
            {
                warning = "Could not read " + FileName + ": " + ex.Message;
                return new List<GatewayServer>();
            }
        }

        internal static bool Save(List<GatewayServer> servers, out string error)
        {
            error = null;
            try
            {
                string path = FilePath;
                string directory = Path.GetDirectoryName(path);
                // Directory.CreateDirectory does nothing when the folder already exists.
                if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);

                var file = new GatewayFile { Servers = servers ?? new List<GatewayServer>() };
                string json = JsonConvert.SerializeObject(file, Formatting.Indented);

                // Write to a temp file and move it over, so a crash mid-write cannot leave a
                // half-written config that fails to parse on the next launch.
                string temp = path + ".tmp";
                File.WriteAllText(temp, json);
                // File.Move will not overwrite an existing target, so an existing file is replaced
                // in one step and is never left deleted.
                if (File.Exists(path)) File.Replace(temp, path, null);
                else File.Move(temp, path);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                error = ex.Message;
                return false;
            }
        }
    }
}

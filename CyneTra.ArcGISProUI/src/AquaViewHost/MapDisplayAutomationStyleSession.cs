using System.Text.Json;
using CyneTra.AquaView.WebHost;

namespace CyneTra.ArcGISProUI.AquaViewHost
{
    /// <summary>
    /// The Map Display style library of a project while an automation session owns the dashboard:
    /// the style files as they were when the session began are kept, saves go to the library as
    /// usual, and Restore puts the library back as it was.
    /// </summary>
    internal sealed class MapDisplayAutomationStyleSession
    {
        private readonly string _projectFolder;
        private readonly string _folder;
        private readonly Dictionary<string, byte[]> _original = new(StringComparer.OrdinalIgnoreCase);
        private bool _ended;

        internal MapDisplayAutomationStyleSession(string projectFolder)
        {
            _projectFolder = projectFolder;
            // The folder MapDisplayStyleLibraryService keeps the "Map Display" styles in.
            _folder = Path.Combine(projectFolder, ".aquaview", "dashboard", "styles", "Map Display");
            if (Directory.Exists(_folder))
                foreach (string file in Directory.GetFiles(_folder, "*.json"))
                    _original[file] = File.ReadAllBytes(file);
        }

        /// <summary>Null once the session has ended, so the caller saves without it.</summary>
        internal MapDisplayStyleLibraryResult? Write(JsonElement arguments)
        {
            lock (_original)
                return _ended ? null : MapDisplayStyleLibraryService.Write(_projectFolder, arguments);
        }

        /// <summary>Removes the styles saved since the session began and rewrites the changed ones.</summary>
        internal MapDisplayStyleCleanupResult Restore()
        {
            lock (_original)
            {
                _ended = true;
                var errors = new List<string>();
                int restored = 0;
                IEnumerable<string> current = Directory.Exists(_folder) ? Directory.GetFiles(_folder, "*.json") : Array.Empty<string>();
                foreach (string file in current.Union(_original.Keys, StringComparer.OrdinalIgnoreCase).ToArray())
                {
                    try
                    {
                        if (!_original.TryGetValue(file, out byte[]? bytes))
                            File.Delete(file);
                        else if (!File.Exists(file) || !File.ReadAllBytes(file).SequenceEqual(bytes))
                        {
                            Directory.CreateDirectory(_folder);
                            File.WriteAllBytes(file, bytes);
                        }
                        else
                            continue;
                        restored++;
                    }
                    catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                    {
                        errors.Add(Path.GetFileName(file) + ": " + ex.Message);
                    }
                }
                return new MapDisplayStyleCleanupResult(errors.Count == 0, restored, errors.ToArray());
            }
        }
    }
}

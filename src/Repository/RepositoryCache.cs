/*
 * Serves svn log entries for a branch URL from three layers: an in-memory dictionary, JSON files
 * under the configured cache folder, and finally the repository provider, whose results are
 * written back to both layers. Each base URL gets a GUID-named subfolder, recorded in an alias map
 * that is read from settings.json on construction and written back by Dispose. File caches
 * therefore carry over between runs only when Dispose is called. Update wipes the cache folder and
 * empties the alias map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dorderia.Merger.Code.Common;
using Dorderia.Merger.Code.Settings;

namespace Dorderia.Merger.Code.Repository
{
    internal class RepositoryCache : IRepositoryCache, IDisposable
    {
        private readonly IRepositoryProvider repositoryProvider;
        private readonly IJsonDataSerializer serializer;
        private readonly MergeConfig config;
        /// <summary>
        /// Keyed by the full target URL (base URL plus folder), so repeat lookups return before any
        /// disk access.
        /// </summary>
        private readonly IDictionary<string, IList<SvnLogEntry>> cache = new Dictionary<string, IList<SvnLogEntry>>();
        /// <summary>
        /// Maps a base URL to its GUID folder name; every folder requested under one base URL
        /// shares that subfolder.
        /// </summary>
        private readonly IDictionary<string, string> aliases;

        public RepositoryCache(IRepositoryProvider repositoryProvider, IJsonDataSerializer serializer, MergeConfig config)
        {
            this.repositoryProvider = repositoryProvider;
            this.serializer = serializer;
            this.config = config;

            this.aliases = serializer.Load(this.BuildConfigPath(), new Dictionary<string, string>());
        }

        public IList<SvnLogEntry> Get(string url, string folder)
        {
            var target = BuildUri(url, folder);

            IList<SvnLogEntry> entriesInMemory;
            if (this.cache.TryGetValue(target, out entriesInMemory))
            {
                return entriesInMemory;
            }

            string alias;
            string path;
            // A known alias with no file for this folder falls through to a fresh collect, which
            // saves into the path built from the existing alias.
            if (this.aliases.TryGetValue(url, out alias))
            {
                path = this.BuildPath(alias, folder);
                if (File.Exists(path))
                {
                    entriesInMemory = this.serializer.Load<IList<SvnLogEntry>>(path, null);
                    this.cache[target] = entriesInMemory;
                    return entriesInMemory;
                }
            }
            else
            {
                // New URLs get a fresh GUID folder; the updated map reaches disk only through
                // Dispose.
                alias = Guid.NewGuid().ToString();
                path = this.BuildPath(alias, folder);
                this.aliases[url] = alias;
            }

            entriesInMemory = this.repositoryProvider.Collect(target);
            this.serializer.Save(path, entriesInMemory);
            this.cache[target] = entriesInMemory;

            return entriesInMemory;
        }

        /// <summary>
        /// Splits the last URL segment off as the folder, e.g. ".../branches/feature" becomes
        /// ".../branches" and "feature"; a trailing slash is dropped.
        /// </summary>
        public IList<SvnLogEntry> Get(string url)
        {
            var uri = new Uri(url);
            var folder = uri.Segments.Last().TrimEnd('/');
            // The index comes from the trimmed string but is applied to the original, which is
            // identical up to that point, so a trailing slash goes with the removed folder.
            return Get(url.Remove(url.TrimEnd('/').LastIndexOf("/" + folder)), folder);
        }

        public void Update()
        {
            if (Directory.Exists(this.config.CacheFolder))
            {
                Directory.Delete(this.config.CacheFolder, true);
            }

            this.aliases.Clear();
        }

        private static string BuildUri(string url, string folder)
        {
            if (!url.EndsWith("/"))
            {
                url += "/";
            }

            return url + folder;
        }

        private string BuildPath(string alias, string folder)
        {
            var dir = Path.Combine(this.config.CacheFolder, alias);
            // Created here so that the Save following BuildPath can write into it.
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            // MergeFrom becomes part of the file name, so "feature" with MergeFrom "100" is stored
            // as "feature.100.json", separate from "feature.json", matching the different logs the
            // provider collects.
            if (!string.IsNullOrEmpty(this.config.MergeFrom))
            {
                folder = folder + "." + this.config.MergeFrom;
            }

            return Path.Combine(dir, folder + ".json");
        }

        private string BuildConfigPath()
        {
            // Also reached from Dispose, so the folder is recreated after Update has deleted it.
            if (!Directory.Exists(this.config.CacheFolder))
            {
                Directory.CreateDirectory(this.config.CacheFolder);
            }

            return Path.Combine(this.config.CacheFolder, "settings.json");
        }

        public void Dispose()
        {
            // An empty alias map is not written, so an existing settings.json is left as it was.
            if (this.aliases.Any())
            {
                this.serializer.Save(this.BuildConfigPath(), this.aliases);
            }
        }
    }
}

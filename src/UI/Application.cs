/*
 * Command-line entry point that picks a task from the first argument, loads the JSON merge config,
 * registers it in the LightInject container and hands the work to the resolved service. Each task
 * handler checks its own argument count and returns false when the count doesn't fit, which sends
 * Run to the help text, and an unknown task does the same. The container is built once in the
 * constructor and disposed with the application, while the config is registered after the
 * arguments are parsed. Every handler except plain merge wraps its service call in Helpers.Handle,
 * so their failures are printed rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LightInject;
using Dorderia.Merger.Code.Commands;
using Dorderia.Merger.Code.Common;
using Dorderia.Merger.Code.Repository;
using Dorderia.Merger.Code.Settings;

namespace Dorderia.Merger.Code.UI
{
    internal class Application : IDisposable
    {
        /// <summary>
        /// Used when no config path is given; RegisterConfig creates this file in the current
        /// directory when it is missing.
        /// </summary>
        private const string DefaultConfigName = "merge-config.json";
        private readonly IServiceContainer container;
        private readonly ServicesRegistrar registrar = new ServicesRegistrar();

        public Application()
        {
            container = registrar.Register();
        }

        public void Run(string[] arguments)
        {
            Console.WriteLine("Merger 1.02, by jdoe, 2015. web-site:https://tools.example/");
            // With no arguments the merge task runs with the default project and config.
            var task = "merge";
            if (arguments.Length >= 1)
            {
                // Only the task name is lowercased, and the other arguments keep their case, which
                // matters for the a and A flags.
                task = arguments[0].ToLower();
            }
            switch (task)
            {
                case "merge":
                    // Each handler returns true once it has taken the task, so help is printed
                    // only for rejected argument lists and unknown tasks.
                    if (DoMerge(arguments)) return;
                    break;
                case "bulk-merge":
                    if (DoBulkMerge(arguments)) return;
                    break;
                case "bulk-switch":
                    if (DoBulkSwitch(arguments)) return;
                    break;
                case "spy":
                    if (DoSpy(arguments)) return;
                    break;
                case "update-cache":
                    if (DoUpdateCache(arguments)) return;
                    break;
            }
            PrintHelp();
        }

        /// <summary>
        /// Usage is update-cache [pathToConfig]; arguments past the second are ignored, so this
        /// task never prints help.
        /// </summary>
        private bool DoUpdateCache(IList<string> arguments)
        {
            Console.WriteLine("Update cache selected");
            var configName = DefaultConfigName;
            if (arguments.Count > 1)
            {
                configName = arguments[1];
            }
            RegisterConfig(configName);


            var cache = container.GetInstance<IRepositoryCache>();
            Helpers.Handle(() =>
            {
                cache.Update();
            });
            return true;
        }

        /// <summary>
        /// spy needs exactly sourceUrl, targetUrl and revisionFrom, and it always loads the default
        /// config file.
        /// </summary>
        private bool DoSpy(IList<string> arguments)
        {
            Console.WriteLine("Collect info selected");
            if (arguments.Count != 4) return false;
            RegisterConfig(DefaultConfigName);

            // Trailing slashes are stripped from both URLs before they reach the spy.
            var sourceUrl = FixUrl(arguments[1]);
            var targetUrl = FixUrl(arguments[2]);
            var revisionFrom = arguments[3];


            var spy = container.GetInstance<ISpyUi>();
            Helpers.Handle(() =>
            {
                spy.Collect(sourceUrl, targetUrl, revisionFrom);
            });
            return true;
        }

        /// <summary>
        /// Usage is bulk-switch [targetSourceUrl] [pathToConfig]; a config path can only be given
        /// after a URL, because it is read from the third position.
        /// </summary>
        private bool DoBulkSwitch(IList<string> arguments)
        {
            Console.WriteLine("Bulk Switch selected");
            if (arguments.Count > 3) return false;
            var configName = DefaultConfigName;
            if (arguments.Count > 2)
            {
                configName = arguments[2];
            }
            // The config is loaded first because the default target, MergeUrl, comes from it.
            var config = RegisterConfig(configName);


            var targetSourceUrl = config.MergeUrl;
            if (arguments.Count > 1)
            {
                targetSourceUrl = arguments[1];
            }
            var switcher = container.GetInstance<IBulkOperations>();
            Helpers.Handle(() =>
            {
                switcher.BulkSwitch(targetSourceUrl);
            });
            return true;
        }

        /// <summary>
        /// Usage: bulk-merge [a|A] [pathToConfig].
        /// </summary>
        private bool DoBulkMerge(IList<string> arguments)
        {
            Console.WriteLine("Bulk Merge selected");
            if (arguments.Count > 3) return false;
            var validation = false;
            if (arguments.Count > 1)
            {
                // Only an exact uppercase 'A' turns validation on; 'a' or any other word leaves it
                // off.
                validation = string.Equals(arguments[1], "A");
            }
            var configName = DefaultConfigName;
            if (arguments.Count > 2)
            {
                configName = arguments[2];
            }
            RegisterConfig(configName);


            var merger = container.GetInstance<IBulkOperations>();
            Helpers.Handle(() =>
            {
                merger.BulkMerge(validation);
            });
            return true;
        }

        /// <summary>
        /// Usage is merge [projectName] [pathToConfig] [a|A], and the project defaults to the
        /// config's ProjectName.
        /// </summary>
        private bool DoMerge(IList<string> arguments)
        {
            Console.WriteLine("Merge selected");
            if (arguments.Count > 4) return false;
            var configName = DefaultConfigName;
            if (arguments.Count > 2)
            {
                configName = arguments[2];
            }
            var config = RegisterConfig(configName);


            var projectName = config.ProjectName;
            if (arguments.Count > 1)
            {
                projectName = arguments[1];
            }
            var merger = container.GetInstance<IMergeUi>();
            // Auto mode needs all four arguments with a fourth of 'a' or 'A', and the case picks
            // validation: 'merge web cfg.json A' calls AutoMerge('web', true), while any other
            // fourth word falls back to the interactive Handle.
            if (arguments.Count == 4 && string.Equals(arguments[3].ToLower(), "a"))
            {
                merger.AutoMerge(projectName, string.Equals(arguments[3], "A"));
            }
            else
            {
                merger.Handle(projectName);
            }
            return true;
        }

        /// <summary>
        /// Loads the config, creating the file from a new MergeConfig when it is missing, expands
        /// its two folder paths and registers the instance in the container; each handler calls
        /// this before resolving its service.
        /// </summary>
        private MergeConfig RegisterConfig(string pathToConfig)
        {
            var serializer = container.GetInstance<IJsonDataSerializer>();
            var currentConfig = serializer.Load(pathToConfig, new MergeConfig());
            currentConfig.CacheFolder = FixPath(currentConfig.CacheFolder);
            currentConfig.SourcesFolder = FixPath(currentConfig.SourcesFolder);
            container.RegisterInstance(currentConfig);
            return currentConfig;
        }

        /// <summary>
        /// Expands environment variables such as %temp% and resolves a relative result against the
        /// current directory into an absolute path.
        /// </summary>
        private static string FixPath(string path)
        {
            return Path.GetFullPath(Environment.ExpandEnvironmentVariables(path));
        }

        /// <summary>
        /// Removes every trailing slash, so 'repo/trunk//' becomes 'repo/trunk', and an empty
        /// string is returned unchanged.
        /// </summary>
        private static string FixUrl(string url)
        {
            while (url.Length > 0 && url.EndsWith("/"))
            {
                url = url.Remove(url.Length - 1);
            }
            return url;
        }

        private static void PrintHelp()
        {
            Console.WriteLine(@"
You are able to do next tasks (by default task = ""merge""):
1) Merge code - you will be able to work with ui via console, or do it in auto mode, if you will specify 'a' or 'A' (the last one with validation), as the last argument.
merger.exe merge [projectName] [pathToConfig] [a]
where: 
   projectName - name of the project to do merge - name of the folder, should be equal to the repository folder name. (if empty it will be readed from config file)
   pathToConfig - path to the merge config (by default ""merge-config.json"").

2) Bulk merge - will be merged all projects in the current directory
merger.exe bulk-merge [a] [pathToConfig]
where:
    a - merge without validation, or A - merge with validation, by default = a
    pathToConfig- path to the merge config (by default ""merge-config.json"").

3) Bulk switch all projects. All subfolders in SourcesFolder will be switched to targetSourceUrl\subfolderName.
merger.exe bulk-switch targetSourceUrl [pathToConfig]
where:
    targetSourceUrl - switch to source url.
    pathToConfig - path to the merge config (by default ""merge-config.json"").

4) Collect info to understood difficulty of the future merge.
merger.exe spy sourceUrl targetUrl revisionFrom
where:
    sourceUrl - repository to merge from.
    targetUrl - repository to merge to.
    revisionFrom - revison when source was create from target, or the beginning of the merge

5) Update cache - svn information is cached. And you need to update it from time to time.
merger.exe update-cache [pathToConfig]
    pathToConfig - path to the merge config (by default ""merge-config.json"").

Configuration file description:
   {
       ""CacheFolder"":""%temp%/merger"", //directory to store repository cache.
       ""MessageDescription"": ""#00000: Merge."", //commit message description. Also message will contains merged revisions and merged commit messages.
       ""SourcesFolder"": """", //root folder with source code, to merge to, without name of the project.
       ""MergeUrl"":"""", //repository url, to do merge from, without name of the project.
       ""Validation"":[""msbuild""], //array of the commands to do validation - just set of the command line operations to execute.
       ""BulkProjectsNames"":"""", //if not empty, than bulk operations will process only projects from this collection (They should be divided by ',').
       ""RevisionsToMerge"":"""", //if not empty, than will be  merged only specified revisions (They should be divided by ',').
       ""AuthorsToMerge"":"""", // if not empty, than will be merged only commits by specified authors (They should be divided by ',').
       ""MessagesToMerge"":"""", // if not empty, than will be merged only commits with messages, which contains at least one of the specified message (They should be divided by ',').
       ""OperationsBeforeMerge"":""CRU"", // list of the operations before merge: C-cleanup, R-revert, U-update. You can use any combination.
       ""MergeFrom"":"""", // if you need to merge changes from revision, specify value, otherwise merge will start on last folder copy.
       ""UseDryMerge"":""false"" //if true - no changes will be saved on disc, when merge have conflicts
    }
");
        }

        public void Dispose()
        {
            container.Dispose();
        }
    }
}

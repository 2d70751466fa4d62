using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SolbeZo.DataSource.Interface;
using SolbeZo.Model;

namespace SolbeZo.Core
{
    /// <summary>
    /// Loads the configured data source plugins from the DataSources folder and searches all of
    /// them at once.
    /// </summary>
    public class DataSourceManager
    {
        #region Fields

        private static readonly string DataSourcePath = "DataSources";

        /// <summary>
        /// Set by <see cref="CancelSearch"/> to stop a running search from waiting.
        /// </summary>
        private readonly ManualResetEvent _searchCancelled = new ManualResetEvent(false);

        #endregion

        #region Constructors

        static DataSourceManager()
        {
            AppDomain currentDomain = AppDomain.CurrentDomain;
            currentDomain.AssemblyResolve += (s, e) =>
            {
                return PluginHandler.AssemblyResolveEventHandler(DataSourcePath, s, e);
            };

            Configuration.Configuration.Instance.ConfigurationChanged += (s, a) =>
            {
                ReloadDataSources();
            };

            ReloadDataSources();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The configured data sources, in configuration order.
        /// </summary>
        public static List<IDataSource> DataSources { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Every data source found in the DataSources folder, constructed and initialized with
        /// no properties, so that its property values are the defaults.
        /// </summary>
        public static IList<PluginWrapper> GetAllDataSourcePlugins()
        {
            var plugins = PluginHandler.ScanFolder(Path.Combine(PluginHandler.GetCurrentDirectory(), DataSourcePath), typeof(IDataSource));

            return plugins.Select(p => new PluginWrapper()
            {
                ConstructedPlugin = LoadDataSource(p.FilePath, p.Type.FullName, new Dictionary<string, string>()),
                FilePath = p.FilePath,
                Type = p.Type
            }).ToList();
        }

        /// <summary>
        /// Searches every data source at once, each on a thread of the thread-pool, and waits
        /// for all of them or for <see cref="CancelSearch"/>.
        /// </summary>
        /// <param name="keywords">Keywords with which to search</param>
        /// <param name="count">The maximum number of albums from each data source</param>
        /// <param name="items">Items that should be loaded in the albums</param>
        /// <param name="exceptionHandler">Receives the exception of a data source that failed</param>
        /// <returns>The albums of each data source that answered, in configuration order</returns>
        public IDictionary<IDataSource, IList<Album>> SearchForAlbums(string keywords, int count, LookupItems items, Action<Exception, IDataSource> exceptionHandler)
        {
            _searchCancelled.Reset();
            List<IDataSource> dataSources = DataSources;
            IList<Album>[] results = new IList<Album>[dataSources.Count];
            CountdownEvent pending = new CountdownEvent(dataSources.Count);

            for (int i = 0; i < dataSources.Count; i++)
            {
                int index = i;
                ThreadPool.QueueUserWorkItem(state =>
                {
                    try
                    {
                        IList<Album> albums = dataSources[index].SearchForAlbums(keywords, count, items);
                        lock (results)
                        {
                            results[index] = albums;
                        }
                    }
                    catch (DataSourceException ex)
                    {
                        exceptionHandler(ex, dataSources[index]);
                    }
                    finally
                    {
                        pending.Signal();
                    }
                });
            }

            WaitHandle.WaitAny(new[] { pending.WaitHandle, _searchCancelled });

            var result = new Dictionary<IDataSource, IList<Album>>();
            lock (results)
            {
                for (int i = 0; i < dataSources.Count; i++)
                {
                    if (results[i] != null)
                    {
                        result.Add(dataSources[i], results[i]);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Makes a running search return with the albums that have come so far.
        /// </summary>
        public void CancelSearch()
        {
            _searchCancelled.Set();
        }

        private static void ReloadDataSources()
        {
            var dataSources = new List<IDataSource>();
            foreach (var d in Configuration.Configuration.Instance.DataSources)
            {
                var dataSource = LoadDataSource(Path.Combine(PluginHandler.GetCurrentDirectory(), Path.Combine(DataSourcePath, d.File)), d.Type, d.Properties);
                d.ConstructedDataSource = dataSource;

                dataSources.Add(dataSource);
            }

            DataSources = dataSources;
        }

        private static IDataSource LoadDataSource(string path, string type, IDictionary<string, string> properties)
        {
            var typeWrapper = PluginHandler.LoadPlugin(path, type);
            var dataSource = (IDataSource)Activator.CreateInstance(typeWrapper.Type);
            dataSource.Initialize(properties);
            return dataSource;
        }

        #endregion
    }
}
